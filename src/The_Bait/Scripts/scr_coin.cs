/*
 * Handles a coin pickup: it waits out an optional delay before taking its launch velocity, spins
 * its graphic, spawns splashes when crossing height -6.34, and is pulled toward the player after
 * touching layer 11. On touching layer 9 it awards a coin with a rising pickup pitch.
 */
using Assets.Common.Source;
using UnityEngine;

public class scr_coin : MonoBehaviour
{
	
	Vector3 rot;
	
	public Transform splash;
	
	public Transform coin_pickup;
	
	public Transform gfx;
	
	[HideInInspector]
	public float delay = 0.01f;
	
	[HideInInspector]
	public Vector2 vel;
	
	public float score;
	
	bool inwater = true;
	
	/// <summary>
	/// Shared by all coins, so quick successive pickups climb in pitch.
	/// </summary>
	static float coinpitch = 1;
	
	bool magnet;
	
	private SFShopManager _shopManager;

	// Use this for initialization
	void Start()
	{
		rot = new Vector3(Random.Range(200f, -200f), Random.Range(200f, -200f), Random.Range(200f, -200f));
		
		rig = GetComponent<Rigidbody2D>();
		
		_shopManager = FindObjectOfType<SFShopManager>();
	}
	
	// Update is called once per frame
	void Update()
	{
		// Velocity is held at zero until the delay runs out, and then vel is applied once.
		if (delay > 0)
		{
			rig.velocity = Vector2.zero;
			delay -= Time.deltaTime;
			if (delay <= 0)
			{
				delay = 0;
				rig.velocity = vel;
			}
		}
		
		gfx.Rotate(rot * Time.deltaTime);
		
		// Removed once it is 15 units below the camera.
		if (transform.position.y < -15 + Camera.main.transform.position.y)
		{
			Destroy(gameObject);
		}
		
		if (transform.position.y > -6.34f && inwater)
		{
			inwater = false;
			Instantiate(splash, new Vector3(transform.position.x, -6.34f, 0), splash.rotation);
		}
		
		if (transform.position.y < -6.34f && !inwater)
		{
			inwater = true;
			Instantiate(splash, new Vector3(transform.position.x, -6.34f, 0), splash.rotation);
		}
	}

	Rigidbody2D rig;
	
	void FixedUpdate()
	{
		if (magnet)
		{
			rig.AddForce(((scr_player.pref_player.transform.position - transform.position)).normalized * 100);
			rig.drag = 1;
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.layer == 9)
		{
			@global.playerhead.SetTrigger("happy");
			
			Transform p = Instantiate(coin_pickup, transform.position, coin_pickup.rotation) as Transform;
			
			// Pitch rises 0.05 for each pickup made 0.1 to 1.5 s after the previous one, so
			// pickups 0.5 s apart play 1.05, 1.10 and so on. It resets to 1 after a longer gap,
			// and that pickup keeps the prefab's pitch.
			if (Time.time - @global.cointime < 1.5f)
			{
				if (Time.time - @global.cointime > 0.1f)
				{
					coinpitch += 0.05f;
					p.GetComponent<AudioSource>().pitch = coinpitch;
				}
			}
			else
			{
				coinpitch = 1;
			}
			
			// Destroy takes effect at the end of the frame, so the coin counts below are still
			// updated.
			Destroy(gameObject);

			if (_shopManager != null)
			{
				_shopManager.AddCoins(1);
			}
			
			@global.coins += 1;
			PlayerPrefs.SetInt("coins", @global.coins);
			
			@global.cointime = Time.time;
		}
		
		if (other.gameObject.layer == 11)
		{
			magnet = true;
		}
	}
	
}
