/*
 * Drives one leaping shark, or the big variant. Start randomises its size and aims a launch at the
 * player. FixedUpdate swaps between underwater and airborne physics as the shark crosses y = -7,
 * with splashes and sounds at each crossing, and an optional glide slows its fall. On collision it
 * either bites, reparenting itself under global.fishparent and cutting global.lives, or glances
 * off and drains global.stamina. The hit flag, set only on a glancing hit, stops LateUpdate from
 * turning the graphic along its velocity.
 */
using UnityEngine;

public class scr_shark : MonoBehaviour
{
	public bool canbite = true;
	public Animator anim;
	/// <summary>
	/// Seconds of glide left; it counts down only while canfly is set and the shark is falling.
	/// </summary>
	float flytime = 0.75f;
	public float verspeed = 20;
	public Transform splash;
	public Transform splashbubbles;
	public ParticleSystem bubbles;
	public ParticleSystem drops;

	public bool canfly;
	public bool big_shark;

	bool fled;

	public AudioClip flysound;
	public AudioClip hitsound;
	public AudioClip[] jumpsound;

	public SpriteRenderer[] sprites;
	public Color[] colors;

	public Collider2D push_collider;

	public Transform gfx;

	public Transform bite_effect;

	public AudioClip[] snd_bite;
	public AudioClip[] snd_splash;
	public AudioClip[] snd_divesplash;

	bool hit;
	bool speedup = true;

	private AudioSource aud;
	private Rigidbody2D rig;
	
	// Use this for initialization
	void Start ()
	{		
		if(big_shark)
		{
            // The big shark starts one unit lower and registers itself in global.pref_shark.
            transform.position -= new Vector3(0, 1, 0);
		    global.pref_shark = transform;
		}

		aud = GetComponent<AudioSource>();

		float scale = Random.Range(0.75f, 1.25f);
		if(big_shark)
		{
			scale = 1;
		}

		// Smaller sharks rise faster: at scale 0.8, a verspeed of 20 becomes 25. The big shark is
		// fixed at scale 1 and then divided by 1.5, giving about 13.3.
		verspeed = verspeed / scale;
		if(big_shark)
		{
			verspeed = verspeed / 1.5f;
		}

		transform.localScale = new Vector3(scale, scale, scale);
		rig = GetComponent<Rigidbody2D>();

        // horspd is the horizontal gap to the player. A quarter of that gap comes off the upward
        // speed, so a gap of 8 lowers verspd by 2.
        horspd = scr_player.pref_player.position.x - transform.position.x;
		verspd = Random.Range(verspeed / 1.25f, verspeed) - Mathf.Abs(horspd) / 4;


		// The big shark gets at least 3 units of horizontal drive toward the player; a gap of
		// exactly zero stays zero.
		if(big_shark && Mathf.Abs(horspd) < 3)
		{
			if(horspd > 0)
			{
				horspd = 3;
			}
			if(horspd < 0)
			{
				horspd = -3;
			}
		}

		// The graphic faces left at x scale 1, so it is mirrored when the player is to the right.
		if(horspd > 0)
		{
            gfx.localScale = new Vector3(-1, 1, 1);
            bubbles.transform.localScale = new Vector3(-1, 1, 1);
		}

		rig.centerOfMass = new Vector2(0,0);

        Color col = colors[Random.Range(0, colors.Length)];
		// The random tint skips the last two sprites.
		for(int i = 0; i < sprites.Length - 2; i++)
		{
			sprites[i].color = col;
		}
	}

	bool inwater;

	float horspd;
	float verspd;


	void LateUpdate()
	{
		if(!hit)
		{
            // Turns the graphic so its facing axis, (-scale.x, 0), points along the current
            // velocity.
            gfx.rotation = Quaternion.FromToRotation(new Vector2(-gfx.localScale.x, 0), rig.velocity);
		}
	}

	void FixedUpdate()
	{
		if(transform.position.y < -7)
		{
			// On entering the water, gravity drops to 0.2 and speed is halved. The splash at
			// surface height -6.34 and its sound happen only while the shark is still moving down.
			if(!inwater)
			{
				rig.gravityScale = 0.2f;
				rig.velocity = rig.velocity / 2;
				inwater = true;

				anim.SetBool("inwater", true);

				bubbles.Play();
				drops.Stop();

                if (rig.velocity.y < 0)
                {
                    Instantiate(splash, new Vector3(transform.position.x, -6.34f, 0), splash.rotation);
                    Instantiate(splashbubbles, new Vector3(transform.position.x, -6.34f, 0), Quaternion.FromToRotation(new Vector2(-1, 0), rig.velocity));

                    aud.pitch = Random.Range(0.9f, 1.1f);
                    aud.PlayOneShot(snd_divesplash[Random.Range(0, snd_divesplash.Length)], Random.Range(1f, 1f));
                }
			}

			// The steering applies only underwater before the first leap. With no lives left, the
			// shark homes in on the player by 0.1 per step. Otherwise it adds the launch vector
			// divided by 300 each step, so (3, 15) adds (0.01, 0.05).
			if(speedup && scr_player.pref_player)
			{
                if (global.lives <= 0)
                {
                    rig.velocity += new Vector2(scr_player.pref_player.position.x - transform.position.x, scr_player.pref_player.position.y - transform.position.y).normalized / 10;
                }
                else
                {
                    rig.velocity += new Vector2(horspd, verspd) / 300;
                }
			}
		}
		else
		{
			// On leaving the water, gravity rises to 2 and velocity doubles. Clearing speedup
			// means the shark never accelerates underwater again after this leap.
			if(inwater)
            {
                if (jumpsound.Length > 0)
                {
                    aud.pitch = Random.Range(0.9f, 1.1f);
                    aud.PlayOneShot(jumpsound[Random.Range(0, jumpsound.Length)], Random.Range(1f, 1f));
                }

				rig.gravityScale = 2f;

				anim.SetBool("inwater", false);

                inwater = false;
				speedup = false;
				rig.velocity = rig.velocity * 2;
				Instantiate(splash, new Vector3(transform.position.x, -6.34f, 0), splash.rotation);

				bubbles.Stop();
				drops.Play();

                aud.pitch = Random.Range(0.9f, 1.1f);
                aud.PlayOneShot(snd_splash[Random.Range(0, snd_splash.Length)], Random.Range(1f, 1f));
			}
		}

		if(canfly)
		{
			// Gliding pins vertical speed at -0.001 and divides horizontal speed by 1.01 each
			// step. The fly sound plays once, and only above the water line.
			if(rig.velocity.y < 0 && flytime > 0)
			{
				if(!fled)
				{
					if(transform.position.y > -7)
					{
						anim.SetBool("fly", true);

                        aud.pitch = Random.Range(0.9f, 1.1f);
                        aud.PlayOneShot(flysound, Random.Range(1f, 1f));

						fled = true;
					}
				}

				anim.SetBool("fly", true);

				rig.velocity = new Vector2(rig.velocity.x / 1.01f,-0.001f);
				flytime -= Time.fixedDeltaTime;

				if(flytime <= 0)
				{
					anim.SetBool("fly", false);
				}
			}
		}

        // The shark is destroyed once it is 15 units below the main camera.
        if (transform.position.y < -15 + Camera.main.transform.position.y)
		{
			Destroy(gameObject);
		}
	}

	void OnCollisionEnter2D(Collision2D coll)
	{
		// It bites unless push_collider exists and is touching the other collider; that case takes
		// the glancing-hit branch.
		if(canbite && (!push_collider || !push_collider.IsTouching(coll.collider)))
		{
            aud.pitch = Random.Range(0.9f, 1.1f);
            aud.PlayOneShot(snd_bite[Random.Range(0, snd_bite.Length)], Random.Range(1f, 1f));

            gfx.rotation = Quaternion.FromToRotation(new Vector2(-gfx.localScale.x, 0), global.fishparent.position - transform.position);

			transform.parent = global.fishparent;
            // Moves the shark 0.4 to 0.5 units toward the parent's origin.
            transform.localPosition -= transform.localPosition.normalized / Random.Range(2.5f, 2f);
			
			// A small shark loses its Rigidbody2D and rides as a plain child. The big shark is
			// pinned to the struck body by a hinge with zero angle range and throws that body at
			// 1.5 times its own velocity.
			if(!big_shark)
			{
				Destroy(rig);
			}
			else
			{
				HingeJoint2D j = gameObject.AddComponent<HingeJoint2D>();
				j.connectedBody = coll.rigidbody;
				j.anchor = transform.InverseTransformPoint(coll.transform.position);
				
				j.useLimits = true;
				j.limits = new JointAngleLimits2D{ max = 0, min = 0 };

				coll.rigidbody.velocity = rig.velocity * 1.5f;

				rig.mass *= 2;
				rig.gravityScale = 1;
				rig.angularVelocity = -rig.velocity.x * 300;
			}

			// The impulse toward fishparent is 100 while lives remain and 20 otherwise.
			if(global.lives > 0)
			{
				coll.rigidbody.AddForceAtPosition(((global.fishparent.position - transform.position)).normalized * 100, transform.position, ForceMode2D.Impulse);
			}
			else
			{
				coll.rigidbody.AddForceAtPosition(((global.fishparent.position - transform.position)).normalized * 20, transform.position, ForceMode2D.Impulse);
			}


            scr_shark scr = GetComponent<scr_shark>();
            // Disabling this script stops FixedUpdate and LateUpdate, so the attached shark no
            // longer steers, glides or despawns.
            scr.enabled = false;

			anim.SetBool("bite", true);
            global.playerhead.SetTrigger("bite");

			drops.Stop();

			// A small shark costs one life; the big shark sets lives to zero.
			if(!big_shark)
			{
				global.lives--;
			}
			else
			{
				if(global.lives > 0)
				{
					global.lives = 0;
				}
			}

			for(int i = 0; i < sprites.Length; i++)
			{
				sprites[i].sortingLayerName = "PlayerFish";
                // lives has already dropped here, so each later biter draws on top. With 3
                // sprites, lives 2 gives orders -6 to -4 and lives 1 gives -3 to -1.
                sprites[i].sortingOrder = i - global.lives * sprites.Length;
			}
		}
		else
		{
			anim.SetBool("bite", true);
            global.playerhead.SetTrigger("bite");

            hit = true;
            rig.angularVelocity = rig.velocity.x * 10;

			// At tough level 0 a hit costs 50 stamina, at level 1 it costs 25, and at level 2 it
			// costs nothing.
			float tough_upg = (2.0f - SFShopManager.GetGoodUpgradeLevel(global.UpgradeTough)) / 2.0f;
            global.stamina -= 50.0f * tough_upg;

            if (global.stamina < 0)
            {
                global.stamina = 0;
            }

			if(global.lives > 0)
			{
				coll.rigidbody.AddForceAtPosition((global.fishparent.position - transform.position).normalized * 200, transform.position, ForceMode2D.Impulse);
		        
				aud.pitch = Random.Range(0.9f, 1.1f);
				aud.PlayOneShot(hitsound, Random.Range(1f, 1f));
			}
		}

		// Both branches spawn the bite effect at the first contact point and parent it to
		// fishparent.
		GameObject bite_eff = Instantiate(bite_effect.gameObject, coll.contacts[0].point, bite_effect.rotation) as GameObject;
		bite_eff.transform.parent = global.fishparent;
	}
}
