// Tests of the studio's common components, built with new GameObject/AddComponent and run by frames as a game would.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using SFBackEnd.App_Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every object is built in code instead of loaded from a scene, and the base is constructed with
/// server set to false.
/// </summary>
public class LibraryTests : GameTest
{
    public LibraryTests() : base(server: false) { }

    // the triangles' signed area: negative when they all wind clockwise, facing Unity's camera
    private static float Area(Mesh m)
    {
        Vector3[] v = m.vertices;
        int[] t = m.triangles;
        return Enumerable.Range(0, t.Length / 3).Sum(i => Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]).z) / 2;
    }

    /// <summary>
    /// Compares by the length of the difference, so the tolerance is a distance: 1e-4 unless given.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, float within = 1e-4f) => Assert.InRange((expected - actual).magnitude, 0, within);

    /// <summary>
    /// The body is dynamic unless kinematic is set, and is placed at (x, y, 0).
    /// </summary>
    private static Rigidbody2D Body(string name, float x, float y, bool kinematic = false)
    {
        Rigidbody2D rb = new GameObject(name).AddComponent<Rigidbody2D>();
        rb.transform.position = new Vector3(x, y, 0);
        rb.isKinematic = kinematic;
        return rb;
    }

    /// <summary>
    /// A dynamic body at x 0 with a default circle collider; the body is returned through the
    /// collider's attachedRigidbody.
    /// </summary>
    private static Rigidbody2D Ball(string name, float y) => Body(name, 0, y).gameObject.AddComponent<CircleCollider2D>().attachedRigidbody;

    /// <summary>
    /// A square trigger of side size, centred on the origin, with the component T added beside it.
    /// </summary>
    private static T Trigger<T>(string name, float size) where T : Component
    {
        BoxCollider2D box = new GameObject(name).AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = true;
        return box.gameObject.AddComponent<T>();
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

        // The block with its peak is a pentagon with 4 fill triangles. Its two grass strips are
        // one along the two slopes and one along the bottom; the vertical sides get none.
        Assert.Contains("ground: 4 triangles, 2 grass strips", Output);
        // The area is 3 × 3 = 9 for the block plus 3 × 1 / 2 = 1.5 for the peak, 10.5 in all. It
        // is negative because the fill winds clockwise.
        Assert.Equal(-10.5f, Area(fill), 3);
        // The collider path is the fill's vertices, flattened to 2D, in the same order.
        Assert.Equal(fill.vertices.Select(p => (Vector2)p), ground.GetComponent<PolygonCollider2D>().GetPath(0));
        // the strips lie along the two slopes and along the bottom, 0.2 thick outwards
        Vector3[][] strips = ground.SplineObjects.Select(o => o.GetComponent<MeshFilter>().sharedMesh.vertices).ToArray();
        // The slope line y = 4 - |x - 1.5| × 2/3 runs from (0,3) up to the peak (1.5,4) and down
        // to (3,3). Strip points may lie 0.01 below it up to 0.25 above it.
        Assert.All(strips[0], p => Assert.InRange(p.y - (4 - Mathf.Abs(p.x - 1.5f) * 2 / 3), -0.01f, 0.25f));
        Assert.All(strips[1], p => Assert.InRange(p.y, -0.2f, 0.001f));
    }

    [Fact]
    public void SplineEditsPointsCornersStylesAndPivot()
    {
        new GameObject("Styles").AddComponent<SFSplineStyles>().Styles = new[] { new SFSplineStyle { MidMaterial = new Material((Shader)null) } };
        SFSpline spline = new GameObject("Ground").AddComponent<SFSpline>();
        Engine.Frame();
        spline.FillStyle(0);
        // The default block gets a single strip for style 0.
        GameObject strip = Assert.Single(spline.SplineObjects);
        // a notch up into the bottom edge: a concave fill; the new point styled as its neighbour
        spline.InsertPoint(2, new Vector3(1.5f, 1.5f, 0), EPointType.Corner);
        spline.BuildMesh();
        // The rebuild destroys the old strip, which then compares equal to null, and makes one new
        // strip.
        Assert.True(strip == null && spline.SplineObjects.Length == 1);
        // The notch cuts a triangle with base 3 and height 1.5 from the bottom edge: 9 - 2.25 =
        // 6.75.
        Assert.Equal(-6.75f, Area(spline.GetComponent<MeshFilter>().sharedMesh), 3);
        spline.RemovePoint(3);
        // corners aim a third of the way to their neighbours; a tangent point's handles are made opposite
        SFSplinePoint p = spline.Points[1];
        p.PointType = EPointType.Tangent;
        p.LeftPos = new Vector3(2, 4, 0);
        p.RightPos = new Vector3(5, 3, 0);
        spline.UpdateCorners();
        Near(new Vector3(0.9f, 3, 0), spline.Points[0].RightPos);
        // The tangent point's handles become opposite. Each offset is half the difference between
        // the given handles: ((5,3) - (2,4)) / 2 = (1.5, -0.5), and the left one is its negative.
        Near(new Vector3(-1.5f, 0.5f, 0), p.LeftPos - p.Pos);
        Near(new Vector3(1.5f, -0.5f, 0), p.RightPos - p.Pos);
        spline.ClearStyle(0);
        Assert.Empty(spline.SplineObjects);
        spline.CenterPivot();
        // The pivot moves to the block's centre (1.5, 1.5). Each point shifts the opposite way, so
        // point 0 at (0,3) becomes (-1.5, 1.5).
        Near(new Vector3(1.5f, 1.5f, 0), spline.transform.position);
        Near(new Vector3(-1.5f, 1.5f, 0), spline.Points[0].Pos);
    }

    [Fact]
    public void SplineUnitesIntervalsAndFindsClosestPos()
    {
        SFSpline spline = new GameObject("Ground").AddComponent<SFSpline>();
        // Adds an interval to outline 0 and returns the merged list as "point,amount-point,amount"
        // entries.
        Func<int, float, int, float, string> add = (s, sa, e, ea) =>
        {
            spline.AddInterval(0, new SFSplineInterval { StartPoint = s, StartAmount = sa, EndPoint = e, EndAmount = ea });
            return string.Join(" ", spline.Outlines[0].Intervals.Select(i => i.StartPoint + "," + i.StartAmount + "-" + i.EndPoint + "," + i.EndAmount));
        };
        add(1, 0, 2, 0);
        Assert.Equal("1,0-3,0", add(1, 0.5f, 3, 0));        // over its end
        Assert.Equal("0,0.5-3,0", add(0, 0.5f, 2, 0));      // over its start
        add(0, 0, 4, 0);                                    // around it
        Assert.Equal("0,0-4,0 5,0-6,0", add(5, 0, 6, 0));   // apart
        Assert.Equal("0,0-6,0", add(4, 0, 5, 0));           // touching both
        Vector3 a = Vector3.zero, b = Vector3.right, c = 2 * b, d = 3 * b;
        // Control points spaced evenly on the x axis give x = 3t. The point (0.75, 2) projects to
        // x 0.75, which is t 0.25.
        Assert.Equal(0.25f, SFSpline.FindClosestPos(new Vector3(0.75f, 2, 0), a, b, c, d), 3);
    }

    [Fact]
    public void RopeHangsSegmentsFromFirstToLast()
    {
        SFRope rope = new GameObject("Rope").AddComponent<SFRope>();
        rope.transform.position = new Vector3(1, 5, 0);
        rope.First = Body("Hook", 0, 0, true).gameObject;
        rope.Last = Body("Bait", 0, 0).gameObject;
        rope.Points = new[] { Vector3.zero, new Vector3(0, -1, 0), new Vector3(1, -1, 0) };
        rope.CreateRope();
        // With no Mid set, CreateRope only logs the error.
        Assert.Contains(Output, l => l.Contains("mid can not be null"));
        // MarkPrefab registers the link object with the engine before it is used as Mid.
        rope.Mid = Engine.MarkPrefab(new GameObject("Link", typeof(Rigidbody2D)));
        rope.CreateRope();
        GameObject[] bent = rope.Segments;
        // From the rope's origin (1,5), the path runs down 1 and right 1, length 2. Four segments
        // of 0.5 have centres 0.25, 0.75, 1.25 and 1.75 along it. The first two lie on the
        // vertical part and the last two on the horizontal part.
        Assert.Equal(new[] { 4.75f, 4.25f, 4, 4, 1, 1, 1.25f, 1.75f }, bent.Select(s => s.transform.position.y).Concat(bent.Select(s => s.transform.position.x)));
        rope.Points = new[] { Vector3.zero, new Vector3(0, -2, 0) };
        rope.CreateRope();
        // Rebuilding destroys the earlier segments.
        Assert.All(bent, s => Assert.True(s == null));
        Engine.Run(2);
        float[] ys = new[] { rope.First }.Concat(rope.Segments).Concat(new[] { rope.Last }).Select(s => s.transform.position.y).ToArray();
        // After 2 s of physics, the straight 2-long rope hangs as hook, four segments and bait
        // spaced 0.5 apart, each within 0.05.
        Assert.All(ys.Zip(new[] { 5.25f, 4.75f, 4.25f, 3.75f, 3.25f, 2.75f }), y => Assert.Equal(y.Second, y.First, 0.05f));
    }

    private static SFMover Mover(string name, params SFMoverPoint[] points)
    {
        SFMover mover = new GameObject(name).AddComponent<SFMover>();
        mover.transform.position = new Vector3(-1, -1, 0);
        mover.Points = points;
        return mover;
    }

    [Fact]
    public void MoverWaitsAtItsPointsAndPingPongs()
    {
        SFMover mover = Mover("Platform", new SFMoverPoint(), new SFMoverPoint { Pos = new Vector3(2, 0, 0), WaitTime = 0.5f });
        mover.AddPoint();
        mover.Points[2].WaitTime = 1;
        mover.AutoPlay = true;
        Animator anim = mover.ExtraAnimator = mover.gameObject.AddComponent<Animator>();
        // Runs until absolute time t. It then checks the position within 0.15 and the Animator's
        // MoveState value.
        Action<float, float, float, int> at = (t, x, y, state) =>
        {
            Engine.Run(t - Time.time);
            Near(new Vector3(x, y, 0), mover.transform.position, 0.15f);
            Assert.Equal(state, anim.GetInteger("MoveState"));
        };
        at(0.75f, 2, 0, 1);      // waits 0.5 s at the second point
        at(2.25f, 2, 2, 1);      // then 1 s at the added one, 3,3 from where the mover stood
        at(3.3f, 2, 0, 2);       // waits at the second point again
        Engine.Run(4.1f - Time.time);
        // By 4.1 s the mover has turned at its last point, and it is moving forward again.
        Assert.True(mover.MovesForward);
    }

    [Fact]
    public void ButtonTriggerPressesOnTouchAndResets()
    {
        SFButtonTrigger button = Trigger<SFButtonTrigger>("Button", 1);
        button.AutoReset = true;
        button.Source = button.gameObject.AddComponent<Animator>();
        button.Target = new GameObject("Door").AddComponent<Animator>();
        SFMover cap = button.SourceMover = Mover("Cap", new SFMoverPoint(), new SFMoverPoint());
        SFMover door = button.TargetMover = Mover("DoorMover", new SFMoverPoint(), new SFMoverPoint());
        cap.MovesForward = door.MovesForward = false;
        // The ball starts at 1.5 with radius 0.25 and falls into the 1 × 1 trigger at the origin.
        Ball("Ball", 1.5f).GetComponent<CircleCollider2D>().radius = 0.25f;
        Engine.Run(0.5f);
        // Within 0.5 s the touch has started both movers forward and set the press and activate
        // bools.
        Assert.True(cap.MovesForward && door.MovesForward && button.Source.GetBool("OnPressed") && button.Target.GetBool("OnActivated"));
        Engine.Run(0.6f);   // fallen through, and AutoResetTime later
        Assert.False(cap.MovesForward || door.MovesForward);
        Assert.True(button.Source.GetBool("OnUnpressed") && button.Target.GetBool("OnDeactivated"));
    }

    [Fact]
    public void ForceFieldPushesOnlyWhileRotated()
    {
        SFForceField field = Trigger<SFForceField>("Fan", 4);
        // At identity rotation the field neither pushes nor emits.
        field.Force = new Vector2(0, 20);
        field.ObjRotation = true;
        field.RotatedObject = new GameObject("Blades");
        ParticleSystem air = field.gameObject.AddComponent<ParticleSystem>();
        field.Particles = new[] { air };
        Rigidbody2D ball = Ball("Ball", 0);
        ball.gravityScale = 0;
        Engine.Run(0.3f);
        Assert.False(ball.velocity != Vector2.zero || air.enableEmission);
        field.RotatedObject.transform.rotation = Quaternion.Euler(0, 0, 90);
        Engine.Run(0.3f);
        // Once the blades are rotated 90°, a force of 20 on unit mass for 0.3 s gives about 20 ×
        // 0.3 = 6 upward.
        Assert.InRange(ball.velocity.y, 5, 7);
        Assert.True(air.enableEmission);
    }

    [Fact]
    public void MassChangerSetsMassesWhenItsTagEnters()
    {
        SFMassChanger changer = Trigger<SFMassChanger>("Scale", 1);
        changer.itemtag = "Player";
        changer.mass = 5;
        // The weights are kinematic and stand at x 9, away from the trigger, so only the changer
        // can change their masses.
        changer.items = new[] { Body("Weight1", 9, 0, true).gameObject, Body("Weight2", 9, 2, true).gameObject };
        Ball("Stone", 0);
        Engine.Run(0.1f);
        // An untagged ball entering leaves the default mass of 1.
        Assert.Equal(1, changer.items[0].GetComponent<Rigidbody2D>().mass);
        Ball("Player", 0).tag = "Player";
        Engine.Run(0.1f);
        Assert.All(changer.items, i => Assert.Equal(5, i.GetComponent<Rigidbody2D>().mass));
    }

    [Fact]
    public void BreakableLetsGoOfItsJointsPastBreakAngle()
    {
        Rigidbody2D plank = Body("Plank", 0, 0);
        plank.gravityScale = plank.angularDrag = 0;
        // At -90 degrees per second the plank has turned 40.5° after 0.45 s with its joints still
        // on, and 49.5° after 0.55 s with both off.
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
        // Stay is called repeatedly; it appends only when "stay " is not already the last word, so
        // the calls collapse into one.
        ground.CollisionStayHandler = c => seen += seen.EndsWith("stay ") ? "" : "stay ";
        ground.CollisionExitHandler = c => seen += "exit:" + c.gameObject.name;
        Ball("Ball", 1.5f);
        Engine.Run(1);
        Assert.Equal("enter:Ball stay exit:Ball", seen);
    }

    [Fact]
    public void ShakerShakesAlongItsAmountAndStops()
    {
        SFShaker shaker = new GameObject("Camera").AddComponent<SFShaker>();
        Vector3 start = shaker.transform.position = new Vector3(1, 2, -10);
        shaker.DoShake();
        // 50 frames are sampled as offsets from the start.
        Vector3[] seen = Enumerable.Range(0, 50).Select(i => { Engine.Frame(); return shaker.transform.position - start; }).ToArray();
        // x stays within 0.5, y moves exactly with x, and z never changes.
        Assert.All(seen, d => Assert.True(Mathf.Abs(d.x) <= 0.5f && Mathf.Abs(d.x - d.y) < 1e-5f && d.z == 0));
        // More than 40 distinct offsets out of 50 show that the position keeps changing.
        Assert.True(seen.Distinct().Count() > 40);
        shaker.DoShake();   // again while shaking: around the same start
        Engine.Run(1.1f);
        Assert.Equal(start, shaker.transform.position);
        // The position is still at start half a second later, so the shake has stopped and does
        // not resume.
        Engine.Run(0.5f);
        Assert.Equal(start, shaker.transform.position);
    }

    [Fact]
    public void LineCreatorBuildsAStripForItsPoints()
    {
        SFLineCreator line = new GameObject("Line").AddComponent<SFLineCreator>();
        Func<int, SFLinePoint[]> points = n => Enumerable.Range(0, n).Select(i => new SFLinePoint { Pos = new Vector3(i, 0, 0) }).ToArray();
        line.Points = points(3);
        line.UpdateMesh();
        // The mesh is rebuilt from 3 points to 4, so its arrays must be resized.
        line.Points = points(4);
        line.UpdateMesh();
        Mesh mesh = line.GetComponent<MeshFilter>().sharedMesh;
        // Two vertices and UVs per point give 8. Each of the 3 gaps takes 2 triangles, giving 6 ×
        // 3 = 18 indices.
        Assert.Equal((8, 8, 18), (mesh.vertexCount, mesh.uv.Length, mesh.triangles.Length));
        // The last point's upper vertex sits 0.05 above the line.
        Assert.Equal(new Vector3(3, 0.05f, 0), mesh.vertices[7]);
    }

    [Fact]
    public void MeshSkinnerWeighsTheNearestFourBones()
    {
        GameObject tail = new GameObject("Tail");
        tail.transform.position = new Vector3(1, 2, 0);
        Mesh mesh = new Mesh { vertices = new[] { new Vector3(1, 0, 0), new Vector3(9, 0, 0), new Vector3(0, 1, 0) }, triangles = new[] { 0, 1, 2 } };
        tail.AddComponent<MeshFilter>().sharedMesh = mesh;
        tail.AddComponent<MeshRenderer>();
        SFMeshSkinner skinner = tail.AddComponent<SFMeshSkinner>();
        skinner.Bones = new[] { 1f, 1.4f, 2, 2.5f, 3.2f }.Select(x =>
        {
            CircleCollider2D bone = new GameObject("Bone").AddComponent<CircleCollider2D>();
            (bone.transform.position, bone.radius) = (new Vector3(x, 2, 0), 2);
            return bone.transform;
        }).ToArray();
        skinner.ApplySkin();
        // ApplySkin swaps the MeshFilter and MeshRenderer for a SkinnedMeshRenderer.
        Assert.True(tail.GetComponent<MeshFilter>() == null && tail.GetComponent<MeshRenderer>() == null);
        Mesh m = tail.GetComponent<SkinnedMeshRenderer>().sharedMesh;
        // Vertex 0 is local (1,0), so it sits at world (2,2) under the tail at (1,2).
        BoneWeight w = m.boneWeights[0];   // distances 1, 0.6, 0, 0.5, 1.2: weights 1-(d/2)^2, the farthest left out
        // The weights are bone 2: 1, bone 3: 0.9375, bone 1: 0.91 and bone 0: 0.75, sorted high to
        // low. Bone 4's 1 - 0.6² = 0.64 is dropped.
        Assert.Equal((2, 3, 1, 0), (w.boneIndex0, w.boneIndex1, w.boneIndex2, w.boneIndex3));
        // The kept weights are divided by their sum, 1 + 0.9375 + 0.91 + 0.75 = 3.5975.
        Assert.All(new[] { w.weight0, w.weight1, w.weight2, w.weight3 }.Zip(new[] { 1, 0.9375f, 0.91f, 0.75f }), x => Assert.Equal(x.Second / 3.5975f, x.First, 1e-4f));
        // Each bind pose maps a mesh vertex into that bone's local space as it stood when skinned.
        for (int i = 0; i < 5; i++)
            Near(skinner.Bones[i].InverseTransformPoint(tail.transform.TransformPoint(m.vertices[2])), m.bindposes[i].MultiplyPoint3x4(m.vertices[2]));
    }

    [Fact]
    public void HslAndRgbConvertBothWays()
    {
        // The colours include a grey and black, where saturation is zero and hue carries no
        // information.
        foreach (Color c in new[] { Color.red, new Color(0.2f, 0.9f, 0.4f), new Color(0.1f, 0.3f, 0.7f), new Color(0.6f, 0.2f, 0.8f), new Color(0.5f, 0.5f, 0.5f), Color.black })
        {
            SFHSLConverter.RGB2HSL(c, out double h, out double s, out double l);
            Color back = SFHSLConverter.HSL2RGB(h, s, l);
            Assert.True(Math.Abs(back.r - c.r) + Math.Abs(back.g - c.g) + Math.Abs(back.b - c.b) < 1e-4, c + " came back as " + back);
        }
        SFHSLConverter.RGB2HSL(new Color(0.25f, 0.25f, 0.75f), out double h2, out double s2, out double l2);
        // For (0.25, 0.25, 0.75): lightness (0.75 + 0.25) / 2 = 0.5, saturation 0.5 / (1 - |2 ×
        // 0.5 - 1|) = 0.5, and the blue-dominant hue is 240° / 360 ≈ 0.666667.
        Assert.Equal((0.666667, 0.5, 0.5), (Math.Round(h2, 6), s2, l2));
    }

    [Fact]
    public void PasswordHashIsPbkdf2WithItsSalt()
    {
        byte[] salt = SFPasswordHash.CreateSalt();
        Assert.Equal(24, salt.Length);
        Assert.NotEqual(salt, SFPasswordHash.CreateSalt());
        // The hash string has three colon-separated parts: iterations, salt in Base64, and hash in
        // Base64.
        string[] parts = SFPasswordHash.CreateHash(salt, "turtle").Split(':');
        Assert.Equal("1300000", parts[0]);
        Assert.Equal(salt, Convert.FromBase64String(parts[1]));
        // The stored hash must equal PBKDF2 with HMAC-SHA1, 1,300,000 iterations and 24 output
        // bytes.
        Assert.Equal(Rfc2898DeriveBytes.Pbkdf2("turtle", salt, 1300000, HashAlgorithmName.SHA1, 24), Convert.FromBase64String(parts[2]));
    }

    [Fact]
    public void DebugPrintsTypeFileAndMethodAsConfigured()
    {
        Type debug = typeof(SFSpline).Assembly.GetType("Assets.Common.Source.SFDebug");   // internal to the game
        Func<string, Action<string>> fn = n => (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), debug.GetMethod(n, new[] { typeof(string) }));
        Action<string> log = fn("Log"), warn = fn("LogWarning"), error = fn("LogError");
        // Configure takes nine positional arguments. Only the first, the seventh and the filter
        // list vary here.
        Action<bool, bool, string[]> configure = (off, warnings, filters) => debug.GetMethod("Configure").Invoke(null, new object[] { off, false, true, false, false, true, warnings, true, filters });
        log("one");
        warn("two");
        error("three");
        // The pattern keeps each line's colour, level name and message. It also requires the
        // calling type and method to appear in the line.
        Assert.Equal(new[] { "green VERBOSE one", "yellow WARNING two", "red ERROR three" }, Output.Select(l =>
            Regex.Replace(l, @"^<color=(\w+)> <b>\[.+?\] \[(\w+)\]</b> .*LibraryTests DebugPrintsTypeFileAndMethodAsConfigured\(\)</color><b>  (.*)</b>\n$", "$1 $2 $3")));
        Output.Clear();
        configure(true, true, null);
        log("hidden");
        // With the seventh argument false, warnings are hidden and plain logs are shown.
        configure(false, false, null);
        warn("hidden");
        log("shown");
        // With the filter "PIE", "apple pie" is shown, so matching ignores case. The error "pear"
        // is suppressed by the filter.
        configure(false, true, new[] { "PIE" });
        log("apple pie");
        error("pear");
        Assert.Equal(new[] { "shown", "apple pie" }, Output.Select(l => Regex.Match(l, "<b>  (.*)</b>").Groups[1].Value));
        Output.Clear();
        configure(false, true, new[] { "no file" });
        log.Method.Invoke(null, new object[] { "no file" });   // its caller, the runtime's reflection, has no file name
        Assert.Contains("  no file</b>", Assert.Single(Output));
    }

    [Fact]
    public void FpsShowsTheFramesOfEachSecond()
    {
        Text text = new GameObject("Fps", typeof(RectTransform)).AddComponent<Text>();
        text.gameObject.AddComponent<SFFps>().txt = text;
        Engine.Run(2.5f);
        // After 2.5 s the text shows the frame count of a whole second.
        Assert.Equal("fps: 60", text.text);
    }

    [Fact]
    public void ListScrollsByDragsAndExpandsTheClickedItem()
    {
        GameObject list = new GameObject("List", typeof(RectTransform));
        ((RectTransform)list.transform).sizeDelta = new Vector2(200, 100);
        SFList sfList = list.AddComponent<SFList>();
        sfList.Items = Enumerable.Range(0, 3).Select(i => (RectTransform)new GameObject("Item" + i, typeof(RectTransform), typeof(Animator)).transform).ToArray();
        foreach (RectTransform item in sfList.Items)
            (item.parent, item.sizeDelta) = (list.transform, new Vector2(200, 60));
        Engine.Frame();
        Func<float[]> ys = () => sfList.Items.Select(i => i.anchoredPosition.y).ToArray();
        // In the 100-high list, 60-high items start 5 from the top, each 65 below the one before.
        Assert.Equal(new[] { -5f, -70, -135 }, ys());
        Engine.Drag("List", 40);
        // A drag of 40 moves every item up by 40.
        Assert.Equal(new[] { 35f, -30, -95 }, ys());
        Engine.Drag("List", 100);
        // A further 100 would reach 135 but stops at 90. There the last item spans -40 to -100,
        // the list's bottom.
        Assert.Equal(new[] { 90f, 25, -40 }, ys());   // the last item's end at the list's bottom
        Engine.Drag("List", -500);
        // A large downward drag stops at the starting positions.
        Assert.Equal(new[] { -5f, -70, -135 }, ys());
        Func<int, bool> expanded = i => sfList.Items[i].GetComponent<Animator>().GetBool("IsExpanded");
        Click("Item1");
        Assert.True(expanded(1));
        Click("Item0");
        // Clicking another item collapses the one expanded before.
        Assert.True(expanded(0) && !expanded(1));
    }
}
