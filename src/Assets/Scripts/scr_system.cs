/*
 * Runs a round of play. Update spawns fish, sharks and coin strips on deadlines that are held back
 * until global.started is set, and it regenerates stamina and draws the stamina bars. LateUpdate
 * eases this object after the player and detects the loss below y = -7.5. It also keeps the round
 * clock, the best-time celebration and the blink triggers. Coin balance changes from SFShopManager
 * arrive in OnBalanceChanged, where large gains count up through SFTimerManager animators.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class scr_system : MonoBehaviour
{
	public Transform[] fishes;
    public Transform shark;
	public Transform coin;
    public Image staminaBar;
    public Image staminaBarRed;
    private float staminaRedness;

    public Button[] arrow_buttons;

	public bool reset;

	/// <summary>
	/// These timers become absolute Time.time deadlines once Time.time is added to them.
	/// </summary>
	float timer = 2;
	float sharktimer = 10;
	/// <summary>
	/// Extra seconds between fish; it shrinks by 0.1 per fish until it reaches zero or just below.
	/// </summary>
	float delay = 1;
	float coin_timer = 10;
	/// <summary>
	/// Number of coins in the next strip.
	/// </summary>
	int coin_strip = 1;

	public Transform pref_player;

	public Text play_timer;
	public Text best_time;
	public Text uicoins;

	public Animator timeranim;
	public Animator coinanim;
	public Animator UIanim;

	public Transform rope_parent;

	public AudioSource music;

	public scr_loseUI lose_screen;

	public AudioClip snd_lose;

	public AudioSource CoinAudioSource;
	public ParticleSystem CoinsEffect;

	bool lost;

	// Use this for initialization
	void Start ()
	{
		if(reset)
		{
			// This wipes all PlayerPrefs before the saved coins are read further down.
			PlayerPrefs.DeleteAll();
		}

		global.music = music;
		music.Play();

		var shopManager = FindObjectOfType<SFShopManager>();
		shopManager.AddBalanceChangedHandler(OnBalanceChanged);
		
		global.started = false;	
		timer += Time.time;
		sharktimer += Time.time + Random.Range(0.0f, 2.0f);
		coin_timer += Time.time + Random.Range(0.0f, 2.0f);
		basepos = transform.position;
		start_time = Time.time;

		best_time.text = "" + global.GetBestTime(); 
		
		if(PlayerPrefs.HasKey("coins"))
		{
			global.coins = Mathf.FloorToInt(PlayerPrefs.GetInt("coins"));
		}
		
		prevtime = global.timer;
		prevcoins = global.coins;

		_bestTime = global.GetBestTime();
	}

	float start_time;

	public object GameObject { get; set; }

	float prevtime;
	int prevcoins;

	Vector3 basepos;

	public GameObject TheTopScore;
	private float _bestTime;
	private bool _topScoreReached = false;

	/// <summary>
	/// Gains above 10 count up from the old balance, amount - amountAdded, to the new one over one
	/// second with sound and particles, and a timer with the same delay stops them. Smaller
	/// changes, including spends, set the text at once.
	/// </summary>
	public void OnBalanceChanged(string currency, int amount, int amountAdded)
	{
		// ANIMATE CHANGE ONLY WHEN IT IS LARGE ENOUGH
		if (amountAdded > 10)
		{
			float delay = 1.0f;
			SFTimerManager.GetInstance().AddAnimator((amount - amountAdded), amount, delay, AnimateCoinText, 0.0f, "default", false);
			SFTimerManager.GetInstance().AddTimer(delay, AnimateCoinTextFinished);

			if (CoinAudioSource != null)
			{
				CoinAudioSource.Play();
			}

			if (CoinsEffect != null)
			{
				CoinsEffect.Play();
			}
		}
		else
		{
			uicoins.text = "" + amount;
		}
	}

	private void AnimateCoinText(float amount)
	{
		uicoins.text = "" + (int)amount;
	}

	private void AnimateCoinTextFinished ()
	{
		if (CoinAudioSource != null)
		{
			CoinAudioSource.Stop();
		}

		if (CoinsEffect != null)
		{
			CoinsEffect.Stop();
		}
	}

	#region ANIM

	float prev_stamina;

	AnimationClip _animClip;

	#endregion
	
	// Update is called once per frame
	void Update ()
	{
		// Until the round starts, the deadlines keep moving forward, so after the start the first
		// fish comes at 2 s, the first coins at 10 s and the first shark at 15 s.
		if(!global.started)
		{
			timer = Time.time + 2;
			sharktimer = Time.time + 15;
			coin_timer = Time.time + 10;
			start_time = Time.time;
		}
		else
		{
			// start_time was last set on the frame before the start, so this holds on the first
			// started frame and blinks the timer then.
			if(start_time > Time.time - Time.deltaTime * 1.5f)
			{
				timeranim.SetTrigger("blink");
			}
		}

		// Fish spawn only while rope_parent exists; it is destroyed 3 s after a loss. With no
		// lives left, fish come every 0.1 to 0.3 s.
		if(timer < Time.time && rope_parent)
		{
			int index = Random.Range(0, fishes.Length);
			Instantiate(fishes[index], new Vector3(Random.Range(-6f, 6f), -6 + transform.position.y, 0), fishes[index].rotation);

			if(global.lives <= 0)
			{
				timer = Time.time + 0.1f + Random.Range(0.0f, 0.2f);
			}
			else
			{
				timer = Time.time + 1f + Random.Range(0.0f, 1f) + delay;
			}

			if(delay > 0)
			{
				delay -= 0.1f;
			}
		}

		if(sharktimer < Time.time && global.lives > 0)
		{
			Instantiate(shark, new Vector3(Random.Range(-6f, 6f), -6 + transform.position.y, 0), shark.rotation);

			float rep_upg = 1.0f - 0.1f * SFShopManager.GetGoodUpgradeLevel(global.UpgradeRepeller);
			// The repeller upgrade shrinks only the random part of the interval: at level 2 the
			// interval is 7.5 s plus up to 6 s.
			sharktimer = Time.time + 7.5f + Random.Range(0.0f, 7.5f) * rep_upg;
		}

		if(coin_timer < Time.time && global.lives > 0)
		{
			Vector3 spawnpos = new Vector3(Random.Range(-6f, 6f), -6 + transform.position.y, 0);
		
			// Horizontal speed is ±5 minus half the spawn x, pulling coins toward the centre
			// (spawn x 6 gives -3). Vertical speed is 13 to 15.
			Vector2 veloc = new Vector2(Random.Range(5.0f, -5.0f) - spawnpos.x / 2.0f, Random.Range(5.0f, 3.0f) + 10.0f); 

			for(int i = 0; i < coin_strip; i++)
			{
	            GameObject coin = ((Transform)Instantiate(this.coin, spawnpos, this.coin.rotation)).gameObject;
				scr_coin script = coin.GetComponent<scr_coin>();
				script.delay = 0.01f + i * 0.2f;
				// Each coin's delay is 0.2 s later than the one before and its x is 1.2 further
				// right. For a strip of 2, the offsets are -1.14 and 0.06.
				coin.transform.position += new Vector3((-0.1f * coin_strip + script.delay) * 6, 0, 0);
	            script.vel = veloc;
			}
			
			float greed_upg = 1.0f - 0.1f * SFShopManager.GetGoodUpgradeLevel(global.UpgradeGreedy);
			coin_timer = Time.time + Random.Range(global.GetServerParams().MinCoinSpawnTime, global.GetServerParams().MaxCoinSpawnTime) * greed_upg;
			// The strip gains one coin per CoinStripDivider seconds survived, plus 0 or 1; a
			// result of 0 spawns no coins at the next deadline.
			coin_strip = Random.Range(0, 2) + Mathf.FloorToInt(global.timer / global.GetServerParams().CoinStripDivider);
		}

		if(global.stamina < 100)
		{
			// Stamina regenerates 25 per second up to 100, so the 50 lost to one hit returns in 2
			// s.
			global.stamina += 25 * Time.deltaTime;
			if(global.stamina > 100)
			{
				global.stamina= 100;
			}
		}

		// Any drop since last frame sets the red flash to full; it then fades to zero in 0.1 s.
		if(prev_stamina > global.stamina)
		{
            staminaRedness = 1;
		}
        else if (staminaRedness > 0)
        {
            staminaRedness -= Time.deltaTime * 10;
            if (staminaRedness < 0)
            {
                staminaRedness = 0;
            }
        }

        var colors = arrow_buttons[0].colors;
        // The pressed colour blends from yellow to red using the red bar's alpha, which is still
        // last frame's value at this point.
        colors.pressedColor = Color.red * staminaBarRed.color.a + Color.yellow * (1 - staminaBarRed.color.a);
        
        arrow_buttons[0].colors = colors;
        arrow_buttons[1].colors = colors;

		// Alpha is the missing stamina fraction plus up to 0.2 of flash; at stamina 60 right after
		// a hit it is 0.4 + 0.2 = 0.6.
		staminaBarRed.color = new Color(1, 1, 1, (1 - global.stamina / 100 + staminaRedness / 5));
        staminaBarRed.fillAmount = global.stamina / 100;
		staminaBar.fillAmount = global.stamina/100;

		prev_stamina = global.stamina;
	}

	void LateUpdate()
	{
		if(pref_player)
		{
			// The target is the start position plus (player x/3, player y/2 + 1.5). Each frame
			// closes a deltaTime fraction of the gap, then x is clamped to ±3.5.
			Vector3 basepos2 = new Vector3(pref_player.position.x / 3, pref_player.position.y / 2 + 1.5f, 0);

			transform.position -= (transform.position - (basepos + basepos2)) * Time.deltaTime;

			if(transform.position.x > 3.5f)
			{
				transform.position = new Vector3(3.5f, transform.position.y, transform.position.z);
			}

			if(transform.position.x < -3.5f)
			{
				transform.position = new Vector3(-3.5f, transform.position.y, transform.position.z);
			}
		}

        if (transform.position.y < -7.5f)
        {
        	// The lost flag makes this run once; the y clamp below holds the object at -7.5
        	// afterwards.
        	if(!lost)
        	{
            	Destroy(rope_parent.gameObject, 3);
                UIanim.SetTrigger("lose");
                
                lost = true;
                scr_player.pref_player.GetComponent<Rigidbody2D>().gravityScale = 2;
                
                lose_screen.UpdateLoseScreen();

                music.Stop();
                music.clip = snd_lose;
                music.loop = false;
                music.PlayDelayed(1);
            }
            
            transform.position = new Vector3(transform.position.x, -7.5f, transform.position.z);
        }

		if(global.lives > 0)
		{
			// Time is rounded to tenths; ".0" is added to whole values, which would otherwise
			// print as "12".
			float time = Mathf.Round((Time.time - start_time) * 10) / 10.0f;
			string dec = "";
			if(time == Mathf.Floor(time))
			{
				dec = ".0";
			}
			
			play_timer.text = "" + time + dec;
            global.timer = Mathf.Round((Time.time - start_time) * 10) / 10.0f;

			// The celebration needs a saved best above 0.5 and runs at most once per round. Music
			// dips to 0.5 over 0.2 s, and NotifyAnimationEnded raises it back to 1 when the
			// animation notifier fires.
			if (_bestTime > 0.5f)
			{
				if (!_topScoreReached && global.timer > _bestTime)
				{
					_topScoreReached = true;
					TheTopScore.SetActive(true);
					
					if (global.music != null)
					{
						SFTimerManager.GetInstance().AddAnimator(global.music.volume, 0.5f, 0.2f, SetMusicVolume, 0.0f, "default", false);
					}

					TheTopScore.GetComponentInChildren<Animator>().SetTrigger("top_score_beaten");
					SFAnimatorNotifier animNotifier = TheTopScore.GetComponentInChildren<SFAnimatorNotifier>();
					animNotifier.TriggeredAction1 = NotifyAnimationEnded;
				}
			}
		}

		// Blinks each time the clock crosses a multiple of 10 seconds.
		if(Mathf.Floor(prevtime / 10) < Mathf.Floor(global.timer / 10))
		{
            timeranim.SetTrigger("blink");
		}

		if(prevcoins < global.coins)
		{
			coinanim.SetTrigger("blink");
		}

		prevtime = global.timer;
		prevcoins = global.coins;
	}

	private void SetMusicVolume(float vol)
	{
		if (global.music != null)
		{
			global.music.volume = vol;
		}
	}

	private void NotifyAnimationEnded()
	{
		TheTopScore.SetActive(false);
		SFTimerManager.GetInstance().AddAnimator(0.5f, 1.0f, 0.2f, SetMusicVolume, 0.0f, "default", false);
	}

	public void OnShopButtonClicked()
	{
		Application.LoadLevel("shop");
	}
}
