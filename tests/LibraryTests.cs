// Tests of the studio's common components (issue 8), built with new GameObject/AddComponent and run by frames as a game would.
using System;
using System.Linq;
using System.Security.Cryptography;
using SFBackEnd.App_Start;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class LibraryTests : GameTest
{
    public LibraryTests() : base(server: false) { }

    // twice the signed area of each triangle (negative: clockwise, facing Unity's camera)
    private static float[] Areas(Mesh m)
    {
        Vector3[] v = m.vertices;
        int[] t = m.triangles;
        return Enumerable.Range(0, t.Length / 3).Select(i => Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]).z).ToArray();
    }

    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);

    private static Rigidbody2D Body(string name, float x, float y, bool kinematic = false)
    {
        Rigidbody2D rb = new GameObject(name).AddComponent<Rigidbody2D>();
        rb.transform.position = new Vector3(x, y, 0);
        rb.isKinematic = kinematic;
        return rb;
    }

    private static T Trigger<T>(string name, float size) where T : Component
    {
        GameObject go = new GameObject(name);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = true;
        return go.AddComponent<T>();
    }

    [Fact]
    public void ReadmeExampleBuildsSplineMesh()
    {
        var styles = new GameObject("SplineStyles").AddComponent<SFSplineStyles>();
        styles.Styles = new[] { new SFSplineStyle { Name = "Grass", MidMaterial = new Material(Shader.Find("Sprites/Default")) } };
        var ground = new GameObject("Ground").AddComponent<SFSpline>();   // a 3x3 block by default
        ground.Styles = styles;
        ground.FillMaterial = new Material(Shader.Find("Sprites/Default"));
        ground.InsertPoint(0, new Vector3(1.5f, 4f, 0), EPointType.Corner);  // a peak between the two top corners
        ground.FillStyleDirectional(0, true);      // grass on the edges nearer horizontal; builds the meshes and collider
        Mesh fill = ground.GetComponent<MeshFilter>().sharedMesh;             // the fill, triangulated by SFTriangulator
        Debug.Log("ground: " + fill.triangles.Length / 3 + " triangles, " + ground.SplineObjects.Length + " grass strips");

        Assert.Contains("ground: " + fill.triangles.Length / 3 + " triangles, 2 grass strips", Output);
        Assert.All(Areas(fill), a => Assert.True(a < 0));
        Assert.Equal(-21f, Areas(fill).Sum(), 3);
        Assert.Equal(fill.vertices.Select(p => (Vector2)p), ground.GetComponent<PolygonCollider2D>().GetPath(0));
        // the strips lie along the two slopes and the bottom, 0.2 thick outwards
        Vector3[] slopes = ground.SplineObjects[0].GetComponent<MeshFilter>().sharedMesh.vertices;
        Vector3[] bottom = ground.SplineObjects[1].GetComponent<MeshFilter>().sharedMesh.vertices;
        Assert.All(slopes, p => Assert.InRange(p.y - (4 - Mathf.Abs(p.x - 1.5f) * 2 / 3), -0.01f, 0.25f));
        Assert.All(bottom, p => Assert.InRange(p.y, -0.2f, 0.001f));
        Assert.Equal(3f, bottom.Max(p => p.x) - bottom.Min(p => p.x), 2);
    }

    [Fact]
    public void SplineEditsPointsCornersStylesAndPivot()
    {
        new GameObject("Styles").AddComponent<SFSplineStyles>().Styles = new[] { new SFSplineStyle { MidMaterial = new Material((Shader)null) } };
        SFSpline spline = new GameObject("Ground").AddComponent<SFSpline>();
        Engine.Frame();
        spline.FillStyle(0);
        GameObject strip = Assert.Single(spline.SplineObjects);
        // a notch up into the bottom edge: a concave fill, the new point styled as its neighbour
        spline.InsertPoint(2, new Vector3(1.5f, 1.5f, 0), EPointType.Corner);
        Assert.True(spline.Points[3].GetStyle(0));
        spline.BuildMesh();
        Assert.True(strip == null);
        Assert.Equal(-2 * 6.75f, Areas(spline.GetComponent<MeshFilter>().sharedMesh).Sum(), 3);
        spline.RemovePoint(3);
        Assert.Equal(4, spline.Points.Length);
        // corners aim a third of the way to their neighbours; a tangent point's handles are made opposite
        spline.Points[1].PointType = EPointType.Tangent;
        spline.Points[1].LeftPos = new Vector3(2, 4, 0);
        spline.Points[1].RightPos = new Vector3(5, 3, 0);
        spline.UpdateCorners();
        Near(new Vector3(0.9f, 3, 0), spline.Points[0].RightPos);
        Near(new Vector3(-1.5f, 0.5f, 0), spline.Points[1].LeftPos - spline.Points[1].Pos);
        Near(new Vector3(1.5f, -0.5f, 0), spline.Points[1].RightPos - spline.Points[1].Pos);
        spline.Points[1].PointType = EPointType.Corner;
        spline.ClearStyle(0);
        Assert.Empty(spline.SplineObjects);
        spline.CenterPivot();
        Near(new Vector3(1.5f, 1.5f, 0), spline.transform.position);
        Near(new Vector3(-1.5f, 1.5f, 0), spline.Points[0].Pos);
    }

    [Fact]
    public void SplineUnitesIntervalsAndFindsClosestPos()
    {
        SFSpline spline = new GameObject("Ground").AddComponent<SFSpline>();
        Func<int, float, int, float, SFSplineInterval> span = (s, sa, e, ea) => new SFSplineInterval { StartPoint = s, StartAmount = sa, EndPoint = e, EndAmount = ea };
        Func<object> ends = () => string.Join(" ", spline.Outlines[0].Intervals.Select(i => i.StartPoint + "," + i.StartAmount + "-" + i.EndPoint + "," + i.EndAmount));
        spline.AddInterval(0, span(1, 0, 2, 0));
        spline.AddInterval(0, span(1, 0.5f, 3, 0));   // overlaps its end
        Assert.Equal("1,0-3,0", ends());
        spline.AddInterval(0, span(0, 0.5f, 2, 0));   // overlaps its start
        Assert.Equal("0,0.5-3,0", ends());
        spline.AddInterval(0, span(0, 0, 4, 0));      // holds it
        spline.AddInterval(0, span(5, 0, 6, 0));      // apart
        Assert.Equal("0,0-4,0 5,0-6,0", ends());
        spline.AddInterval(0, span(4, 0, 5, 0));      // touches both
        Assert.Equal("0,0-6,0", ends());
        Vector3 a = Vector3.zero, b = new Vector3(1, 0, 0), c = new Vector3(2, 0, 0), d = new Vector3(3, 0, 0);
        Assert.Equal(0.25f, SFSpline.FindClosestPos(new Vector3(0.75f, 2, 0), a, b, c, d), 3);
        Assert.Equal(1f, SFSpline.FindClosestPos(new Vector3(5, 0, 0), a, b, c, d), 3);
    }

    [Fact]
    public void RopeHangsSegmentsFromFirstToLast()
    {
        GameObject link = new GameObject("Link");
        link.AddComponent<Rigidbody2D>();
        Engine.MarkPrefab(link);
        SFRope rope = new GameObject("Rope").AddComponent<SFRope>();
        rope.transform.position = new Vector3(1, 5, 0);
        rope.First = Body("Hook", 0, 0, true).gameObject;
        rope.Last = Body("Bait", 0, 0).gameObject;
        rope.Points = new[] { Vector3.zero, new Vector3(0, -1, 0), new Vector3(1, -1, 0) };
        rope.CreateRope();
        Assert.Contains(Output, l => l.Contains("[VERBOSE]") && l.Contains("Rope CreateRope()") && l.Contains("mid can not be null"));
        rope.Mid = link;
        rope.CreateRope();
        GameObject[] bent = rope.Segments;
        Assert.Equal(new[] { new Vector3(1, 4.75f, 0), new Vector3(1, 4.25f, 0), new Vector3(1.25f, 4, 0), new Vector3(1.75f, 4, 0) }, bent.Select(s => s.transform.position));
        Assert.Equal(new Vector3(2.25f, 4, 0), rope.Last.transform.position);
        rope.Points = new[] { Vector3.zero, new Vector3(0, -2, 0) };
        rope.CreateRope();
        Assert.All(bent, s => Assert.True(s == null));
        Assert.All(rope.Segments, s => Assert.Equal(rope.transform, s.transform.parent));
        Engine.Run(2);
        float[] ys = new[] { rope.First }.Concat(rope.Segments).Concat(new[] { rope.Last }).Select(s => s.transform.position.y).ToArray();
        Assert.Equal(new[] { 5.25f, 4.75f, 4.25f, 3.75f, 3.25f, 2.75f }, ys, new Close(0.05f));
    }

    [Fact]
    public void MoverWaitsAtItsPointsAndPingPongs()
    {
        SFMover mover = new GameObject("Platform").AddComponent<SFMover>();
        mover.transform.position = new Vector3(-1, -1, 0);
        mover.Points = new[] { new SFMoverPoint(), new SFMoverPoint { Pos = new Vector3(2, 0, 0), WaitTime = 0.5f } };
        mover.AddPoint();
        mover.Points[2].WaitTime = 1;
        mover.AutoPlay = true;
        Animator anim = mover.ExtraAnimator = mover.gameObject.AddComponent<Animator>();
        Action<float, float, float, int> at = (t, x, y, state) =>
        {
            Engine.Run(t - Time.time);
            Assert.InRange((new Vector2(x, y) - (Vector2)mover.transform.position).magnitude, 0, 0.15f);
            Assert.Equal(state, anim.GetInteger("MoveState"));
        };
        at(0.75f, 2, 0, 1);      // waits 0.5 s at the second point
        at(2.25f, 2, 2, 1);      // then 1 s at the last one (added 3,3 from where it stood)
        at(2.8f, 2, 1, 2);       // back
        at(3.3f, 2, 0, 2);       // waits at the second point again
        Engine.Run(4.1f - Time.time);
        Assert.True(mover.MovesForward);
    }

    [Fact]
    public void ButtonTriggerPressesOnTouchAndResets()
    {
        SFMover Mover(string name)
        {
            SFMover m = new GameObject(name).AddComponent<SFMover>();
            m.Points = new[] { new SFMoverPoint(), new SFMoverPoint { Pos = Vector3.up } };
            m.MovesForward = false;
            return m;
        }
        SFButtonTrigger button = Trigger<SFButtonTrigger>("Button", 1);
        button.AutoReset = true;
        button.Source = button.gameObject.AddComponent<Animator>();
        button.SourceMover = Mover("Cap");
        button.Target = new GameObject("Door").AddComponent<Animator>();
        button.TargetMover = Mover("DoorMover");
        Body("Ball", 0, 1.5f).gameObject.AddComponent<CircleCollider2D>().radius = 0.25f;
        Engine.Run(0.2f);
        Assert.False(button.SourceMover.MovesForward || button.Source.GetBool("OnPressed"));
        Engine.Run(0.3f);
        Assert.True(button.SourceMover.MovesForward && button.TargetMover.MovesForward);
        Assert.True(button.Source.GetBool("OnPressed") && button.Target.GetBool("OnActivated"));
        Engine.Run(0.6f);
        Assert.False(button.SourceMover.MovesForward || button.TargetMover.MovesForward);
        Assert.True(button.Source.GetBool("OnUnpressed") && button.Target.GetBool("OnDeactivated"));
    }

    [Fact]
    public void ForceFieldPushesOnlyWhileRotated()
    {
        SFForceField field = Trigger<SFForceField>("Fan", 4);
        field.Force = new Vector2(0, 20);
        field.ObjRotation = true;
        field.RotatedObject = new GameObject("Blades");
        field.Particles = new[] { field.gameObject.AddComponent<ParticleSystem>() };
        Rigidbody2D ball = Body("Ball", 0, 0);
        ball.gameObject.AddComponent<CircleCollider2D>().radius = 0.25f;
        ball.gravityScale = 0;
        Engine.Run(0.3f);
        Assert.Equal(Vector2.zero, ball.velocity);
        Assert.False(field.Particles[0].enableEmission);
        field.RotatedObject.transform.rotation = Quaternion.Euler(0, 0, 90);
        Engine.Run(0.3f);
        Assert.InRange(ball.velocity.y, 5, 7);
        Assert.True(field.Particles[0].enableEmission);
    }

    [Fact]
    public void MassChangerSetsMassesWhenItsTagEnters()
    {
        SFMassChanger changer = Trigger<SFMassChanger>("Scale", 1);
        changer.itemtag = "Player";
        changer.mass = 5;
        changer.items = new[] { Body("Weight1", 9, 0, true).gameObject, Body("Weight2", 9, 2, true).gameObject };
        Body("Stone", 0, 0).gameObject.AddComponent<CircleCollider2D>();
        Engine.Run(0.1f);
        Assert.Equal(1, changer.items[0].GetComponent<Rigidbody2D>().mass);
        GameObject player = Body("Player", 0, 0).gameObject;
        player.tag = "Player";
        player.AddComponent<CircleCollider2D>();
        Engine.Run(0.1f);
        Assert.All(changer.items, i => Assert.Equal(5, i.GetComponent<Rigidbody2D>().mass));
    }

    [Fact]
    public void BreakableLetsGoOfItsJointsPastBreakAngle()
    {
        Rigidbody2D plank = Body("Plank", 0, 0);
        plank.gravityScale = 0;
        plank.angularDrag = 0;
        plank.angularVelocity = -90;
        SFBreakable breakable = plank.gameObject.AddComponent<SFBreakable>();
        breakable.BreakableJoint = plank.gameObject.AddComponent<HingeJoint2D>();
        breakable.BreakableJoint2 = plank.gameObject.AddComponent<HingeJoint2D>();
        Engine.Run(0.45f);
        Assert.True(breakable.BreakableJoint.enabled);
        Engine.Run(0.1f);
        Assert.False(breakable.BreakableJoint.enabled || breakable.BreakableJoint2.enabled);
    }

    [Fact]
    public void CollisionNotifierHandsCollisionsToItsHandlers()
    {
        SFCollisionNotifier ground = new GameObject("Ground").AddComponent<SFCollisionNotifier>();
        ground.gameObject.AddComponent<BoxCollider2D>();
        string seen = "";
        ground.CollisionEnterHandler = c => seen += "enter:" + c.gameObject.name + " ";
        ground.CollisionStayHandler = c => seen += seen.EndsWith("stay ") ? "" : "stay ";
        ground.CollisionExitHandler = c => seen += "exit:" + c.gameObject.name;
        Body("Ball", 0, 1).gameObject.AddComponent<CircleCollider2D>().radius = 0.25f;
        Engine.Run(1);
        Assert.Equal("enter:Ball stay exit:Ball", seen);
    }

    [Fact]
    public void ShakerShakesAlongItsAmountAndStops()
    {
        SFShaker shaker = new GameObject("Camera").AddComponent<SFShaker>();
        shaker.transform.position = new Vector3(1, 2, -10);
        Engine.Frame();
        Assert.Equal(new Vector3(1, 2, -10), shaker.transform.position);
        shaker.DoShake();
        Vector3[] seen = Enumerable.Range(0, 50).Select(i => { Engine.Frame(); return shaker.transform.position - new Vector3(1, 2, -10); }).ToArray();
        Assert.All(seen, d => Assert.True(Mathf.Abs(d.x) <= 0.5f && Mathf.Abs(d.x - d.y) < 1e-5f && d.z == 0));
        Assert.True(seen.Distinct().Count() > 40);
        Engine.Run(1);
        Vector3 still = shaker.transform.position;
        Engine.Run(0.5f);
        Assert.Equal(still, shaker.transform.position);
    }

    [Fact]
    public void MeshSkinnerWeighsTheNearestFourBones()
    {
        GameObject body = new GameObject("Tail");
        body.transform.position = new Vector3(1, 2, 0);
        Mesh mesh = new Mesh { vertices = new[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(9, 0, 0) } };
        mesh.triangles = new[] { 0, 1, 2 };
        body.AddComponent<MeshFilter>().sharedMesh = mesh;
        body.AddComponent<MeshRenderer>();
        SFMeshSkinner skinner = body.AddComponent<SFMeshSkinner>();
        skinner.Bones = new[] { 0f, 0.4f, 1f, 1.5f, 2.2f }.Select(x =>
        {
            GameObject bone = new GameObject("Bone");
            bone.transform.position = new Vector3(1 + x, 2, 0);
            bone.AddComponent<CircleCollider2D>().radius = 2;
            return bone.transform;
        }).ToArray();
        skinner.ApplySkin();
        Assert.True(body.GetComponent<MeshFilter>() == null && body.GetComponent<MeshRenderer>() == null);
        SkinnedMeshRenderer skin = body.GetComponent<SkinnedMeshRenderer>();
        Mesh m = skin.sharedMesh;
        Assert.Equal(mesh.vertices, m.vertices);
        Assert.Equal(skinner.Bones, skin.bones);
        BoneWeight w = m.boneWeights[0];   // distances 1, 0.6, 0, 0.5, 1.2: weights 1-(d/2)^2, the farthest left out
        Assert.Equal((2, 3, 1, 0), (w.boneIndex0, w.boneIndex1, w.boneIndex2, w.boneIndex3));
        float total = 1 + 0.9375f + 0.91f + 0.75f;
        Assert.Equal(new[] { 1 / total, 0.9375f / total, 0.91f / total, 0.75f / total }, new[] { w.weight0, w.weight1, w.weight2, w.weight3 }, new Close(1e-4f));
        Assert.Equal(0, m.boneWeights[2].weight0);
        for (int i = 0; i < 5; i++)
            Near(skinner.Bones[i].InverseTransformPoint(body.transform.TransformPoint(m.vertices[1])), m.bindposes[i].MultiplyPoint3x4(m.vertices[1]));
    }

    private class Close(float within) : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => Math.Abs(a - b) < within;
        public int GetHashCode(float a) => 0;
    }

    [Fact]
    public void HslAndRgbConvertBothWays()
    {
        foreach (Color c in new[] { Color.red, new Color(0.8f, 0.2f, 0.2f), new Color(0.2f, 0.9f, 0.4f), new Color(0.1f, 0.3f, 0.7f), new Color(0.6f, 0.2f, 0.8f), new Color(0.5f, 0.5f, 0.5f), Color.black })
        {
            SFHSLConverter.RGB2HSL(c, out double h, out double s, out double l);
            Color back = SFHSLConverter.HSL2RGB(h, s, l);
            Assert.True(Math.Abs(back.r - c.r) + Math.Abs(back.g - c.g) + Math.Abs(back.b - c.b) < 1e-4, c + " came back as " + back);
        }
        Assert.Equal(new Color(0, 1, 0), SFHSLConverter.HSL2RGB(1 / 3.0, 1, 0.5));
        SFHSLConverter.RGB2HSL(new Color(0.25f, 0.25f, 0.75f), out double h2, out double s2, out double l2);
        Assert.Equal((0.666667, 0.5, 0.5), (Math.Round(h2, 6), s2, l2));
    }

    [Fact]
    public void PasswordHashIsPbkdf2WithItsSalt()
    {
        byte[] salt = SFPasswordHash.CreateSalt();
        Assert.Equal(24, salt.Length);
        Assert.NotEqual(salt, SFPasswordHash.CreateSalt());
        string[] parts = SFPasswordHash.CreateHash(salt, "turtle").Split(':');
        Assert.Equal("1000", parts[0]);
        Assert.Equal(salt, Convert.FromBase64String(parts[1]));
        Assert.Equal(Rfc2898DeriveBytes.Pbkdf2("turtle", salt, 1000, HashAlgorithmName.SHA1, 24), Convert.FromBase64String(parts[2]));
    }

    [Fact]
    public void DebugPrintsTypeFileAndMethodAsConfigured()
    {
        Type debug = typeof(SFSpline).Assembly.GetType("Assets.Common.Source.SFDebug");
        Func<string, Action<string>> fn = n => (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), debug.GetMethod(n, new[] { typeof(string) }));
        Action<string> log = fn("Log"), warn = fn("LogWarning"), error = fn("LogError");
        Action<bool, bool, string[]> configure = (off, warnings, filters) =>
            debug.GetMethod("Configure").Invoke(null, new object[] { off, false, true, false, false, true, warnings, true, filters });
        log("one");
        warn("two");
        error("three");
        Assert.Equal(new[] { "<color=green>VERBOSE one", "<color=yellow>WARNING two", "<color=red>ERROR three" },
            Output.Select(l => l.Split(' ')[0] + l.Split("] [")[1].Split(']')[0] + " " + l.Split("<b>  ")[1].Split("</b>")[0]));
        Assert.All(Output, l => Assert.Contains("LibraryTests DebugPrintsTypeFileAndMethodAsConfigured()</color>", l));
        Output.Clear();
        configure(true, true, null);
        log("hidden");
        configure(false, false, null);
        warn("hidden");
        log("shown");
        configure(false, true, new[] { "PIE" });
        log("apple pie");
        error("pear");
        Assert.Equal(2, Output.Count);
        Assert.Contains("shown", Output[0]);
        Assert.Contains("apple pie", Output[1]);
    }

    [Fact]
    public void FpsShowsTheFramesOfEachSecond()
    {
        Text text = new GameObject("Fps", typeof(RectTransform)).AddComponent<Text>();
        text.gameObject.AddComponent<SFFps>().txt = text;
        Engine.Run(2.5f);
        Assert.Equal("fps: 60", text.text);
    }

    [Fact]
    public void ListScrollsByDragsAndExpandsTheClickedItem()
    {
        GameObject list = new GameObject("List", typeof(RectTransform));
        ((RectTransform)list.transform).sizeDelta = new Vector2(200, 100);
        SFList sfList = list.AddComponent<SFList>();
        sfList.Items = Enumerable.Range(0, 3).Select(i =>
        {
            RectTransform item = (RectTransform)new GameObject("Item" + i, typeof(RectTransform)).transform;
            item.SetParent(list.transform, false);
            item.sizeDelta = new Vector2(200, 60);
            item.gameObject.AddComponent<Animator>();
            return item;
        }).ToArray();
        Engine.Frame();
        Func<float[]> ys = () => sfList.Items.Select(i => i.anchoredPosition.y).ToArray();
        Assert.Equal(new[] { -5f, -70, -135 }, ys());
        Assert.True(Engine.Drag("List", 40));
        Assert.Equal(new[] { 35f, -30, -95 }, ys());
        Engine.Drag("List", 100);
        Assert.Equal(new[] { 90f, 25, -40 }, ys());   // the last item's end at the list's bottom
        Engine.Drag("List", -500);
        Assert.Equal(new[] { -5f, -70, -135 }, ys());
        Func<int, bool> expanded = i => sfList.Items[i].GetComponent<Animator>().GetBool("IsExpanded");
        Click("Item1");
        Assert.True(expanded(1));
        Click("Item0");
        Assert.True(expanded(0) && !expanded(1));
        // a press that ends 50 pixels away is a drag, not a click
        EventTrigger trigger = list.GetComponent<EventTrigger>();
        foreach (var (id, y) in new[] { (EventTriggerType.PointerDown, -70f), (EventTriggerType.PointerUp, -20f) })
            trigger.delegates.Where(e => e.eventID == id).ToList().ForEach(e => e.callback.Invoke(new PointerEventData { position = new Vector2(0, y) }));
        Assert.True(expanded(0) && !expanded(1));
    }
}
