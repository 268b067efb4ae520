/*
 * Controls the hanging player: it applies shop upgrade levels to lives, stamina, swing power and
 * magnet radius, turns left and right button presses into horizontal impulses that cost stamina,
 * and plays voice and rope sounds. SFButtonHandler polls input in Update, and FixedUpdate reads
 * it. Shared values live in @global, which other scripts change; prevlives and prevcoins keep the
 * previous step's values so FixedUpdate can react to hits, pickups and death. Once lives reach
 * zero the rope is freed and the player falls.
 */
using System;
using System.Collections.Generic;
using Assets.Common.Source;
using UnityEngine;
using UnityEngine.UI;

public class scr_player : MonoBehaviour
{
	
	public Animator head_anim;
	
	/// <summary>
	/// Static so coins can steer toward the player without holding a reference.
	/// </summary>
	public static Transform pref_player;
	
	public Transform playerPuller;
	public Transform constraint;
	
	public Rigidbody2D rope;
	
	public Transform fishparent;
	
	public ParticleSystem bubbles;
	
	public Transform directions;
	
	public Transform big_splash;
	
	public AudioSource aud;
	
	public AudioClip[] voice_happy;
	public AudioClip[] voice_hurt;
	public AudioClip voice_die;
	public AudioClip[] voice_underwater;
	public AudioClip[] ropesound;
	public AudioClip[] idlevoice;
	public AudioClip[] voice_shark;
	
	bool shark;
	
	float rsound_time;
	float ivoice_time;
	bool pulling;
	bool inwater;
	
	float happytime;
	
	int prevlives;
	int prevcoins;

	Vector2 touch;
	Vector2 prevTouch;
	int prevTouchCount;
	Vector2 touchDelta;

	Rigidbody2D rig;

	public Button LeftButton;
	public Button RightButton;

	public CircleCollider2D MagnetCollider;

	private SFButtonHandler _buttonHandler = new SFButtonHandler();

	// Use this for initialization
	void Start()
	{
		string[] upgradeTypes = new string[]
		{
			@global.UpgradeExtraFish,
			@global.UpgradeStamina,
			@global.UpgradeCoinMagnet,
			@global.UpgradeRepeller,
			@global.UpgradeTough,
			@global.UpgradeSwing,
			@global.UpgradeGreedy,
		};

		foreach (string upgradeType in upgradeTypes)
		{
			SFDebug.Log(upgradeType + " current upgade level=" + SFShopManager.GetGoodUpgradeLevel(upgradeType));
		}

		// Three base lives plus one per extra fish level.
		@global.maxlives = 3 + SFShopManager.GetGoodUpgradeLevel(@global.UpgradeExtraFish);
		if (MagnetCollider != null)
		{
			// With the default 0.8 per level, level 2 gives a radius of 0.8 + 1.6 = 2.4.
			MagnetCollider.radius = 0.8f + SFShopManager.GetGoodUpgradeLevel(@global.UpgradeCoinMagnet) * @global.GetServerParams().MagnetRadiusPerLevel;
		}

		prevlives = @global.lives;
		prevcoins = @global.coins;
		
		@global.playerhead = head_anim;

		GetComponent<Rigidbody2D>().velocity = new Vector2(UnityEngine.Random.Range(2f, -2f), 0);
		pref_player = transform;

		rig = GetComponent<Rigidbody2D>();
		
		@global.stamina = 100 + SFShopManager.GetGoodUpgradeLevel(@global.UpgradeStamina) * 10;
		@global.lives = @global.maxlives;
		
		@global.fishparent = fishparent;

		// The swing upgrade adds 10% per level: level 3 gives 8 × 1.3 = 10.4.
		@global.player_power = 8 * (1f + 0.1f * SFShopManager.GetGoodUpgradeLevel(@global.UpgradeSwing));

		_buttonHandler.Buttons = new Button[] { LeftButton, RightButton };
		_buttonHandler.SetupButtons();
		_buttonHandler.SetMapping(LeftButton, KeyCode.A, false);
		_buttonHandler.SetMapping(RightButton, KeyCode.D, false);
	}

	void Update()
	{
		// Polled every frame so FixedUpdate sees the current held state of both buttons.
		_buttonHandler.CheckInput(new List<int>());
	}

	void FixedUpdate()
	{
		if (@global.lives > 0)
		{
			if (_buttonHandler.IsButtonDown(LeftButton) || _buttonHandler.IsButtonDown(RightButton))
			{
				// The directions object is destroyed on the first press, so later checks find it
				// gone and this block runs once: it starts the run and unpauses time keeping.
				if (directions)
				{
					Destroy(directions.gameObject);
					@global.started = true;
					SFTimeKeeping.GetInstance().SetPaused(false);
				}
			}
			
			if (_buttonHandler.IsButtonDown(RightButton) || _buttonHandler.IsButtonDown(LeftButton))
			{
				// Holding either button drains 75 stamina per second, which is 1.5 per step at a
				// 0.02 s fixed step.
				@global.stamina -= 75 * Time.fixedDeltaTime;
			}
			
			// Impulses are added only below 10 units/s of horizontal speed and above 5 stamina;
			// beyond x = ±7, horizontal speed is halved each step.
			if (Mathf.Abs(rig.velocity.x) < 10 && @global.stamina > 5)
			{
				bool pushed = false;
				if (_buttonHandler.IsButtonDown(RightButton))
				{
					rig.AddForce(new Vector2(@global.player_power, 0), ForceMode2D.Impulse);
					pushed = true;
				}
				
				if (_buttonHandler.IsButtonDown(LeftButton))
				{
					rig.AddForce(new Vector2(-@global.player_power, 0), ForceMode2D.Impulse);
					pushed = true;
				}
				
				if (Mathf.Abs(transform.position.x) > 7)
				{
					rig.velocity = new Vector2(rig.velocity.x / 2, rig.velocity.y);
				}
			}

			if (@global.stamina < 0)
			{
				@global.stamina = 0;
			}
		}
		else
		{
			// The rope's kinematic flag shows whether it is still held, so the constraint is
			// destroyed only once.
			if (rope.isKinematic)
			{
				rope.isKinematic = false;
				Destroy(constraint.gameObject);
			}
			
			// On the first step below y = -7 after death, the player is stopped, drag is added,
			// bubbles start and a splash spawns at -6.34.
			if (transform.position.y < -7 && !inwater)
			{
				bubbles.Play();
				rig.drag = 5;
				rig.velocity = new Vector2(0, 0);
				inwater = true;
				
				Instantiate(big_splash, new Vector3(transform.position.x, -6.34f, 0), big_splash.rotation);
				
				aud.PlayOneShot(voice_underwater[UnityEngine.Random.Range(0, voice_underwater.Length)], 1);
			}
		}

		// Each sound has its own next-play time, rerolled after playing, and plays only while
		// swinging faster than 2 units/s.
		if (rsound_time < Time.time)
		{
			if (Mathf.Abs(rig.velocity.x) > 2)
			{
				aud.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
				aud.PlayOneShot(ropesound[UnityEngine.Random.Range(0, ropesound.Length)], 1);
				rsound_time = Time.time + UnityEngine.Random.Range(1.5f, 6.0f);
			}
		}

		if (ivoice_time < Time.time)
		{
			if (Mathf.Abs(rig.velocity.x) > 2)
			{
				aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
				aud.PlayOneShot(idlevoice[UnityEngine.Random.Range(0, idlevoice.Length)], 1);
				ivoice_time = Time.time + UnityEngine.Random.Range(3.0f, 12.0f);
			}
		}

		// Compared against the previous step's values: a loss of lives that leaves some plays the
		// hurt voice, more coins play the happy voice at most every half second, and reaching zero
		// plays the death voice once.
		if (prevlives > @global.lives && @global.lives > 0)
		{
			aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
				aud.PlayOneShot(voice_hurt[UnityEngine.Random.Range(0, voice_hurt.Length)], 1);
		}

		if (@global.lives > 0)
		{
			if (prevcoins < @global.coins && Time.time - happytime > 0.5f)
			{
				aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
				aud.PlayOneShot(voice_happy[UnityEngine.Random.Range(0, voice_happy.Length)], 1);
				happytime = Time.time;
			}
		}

		if (@global.lives == 0 && prevlives > 0)
		{
			aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
			aud.PlayOneShot(voice_die, 1);
		}

		prevlives = @global.lives;
		
		prevcoins = @global.coins;
	}

	public void OnDirectionsClicked()
	{
	}
	
}
