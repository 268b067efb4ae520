/*
 * Drives a store menu whose four pages sit at different places in the scene. Button handlers call
 * MoveTo to choose a target page, and Update then glides the camera toward that page, pulls it
 * back along z and blends the background colour to the page's PageColor. A page is activated when
 * it is targeted, and HideInactivePages switches off the other pages once a move settles, and also
 * 1.5 s after Start. Balance changes reported by SFShopManager rewrite the coin labels; gains
 * above 10 animate the count with sound and particles. OffersPage takes a tint when reached
 * through buy coins, and free coins restores its saved colour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Common.Source;

public class SFBaitStore : MonoBehaviour
{
    public Camera MainCamera;
    public SFBaitStorePage MainPage;
    public SFBaitStorePage OffersPage;
    public SFBaitStorePage ShopPage;
    public SFBaitStorePage UpgradePage;	
    public GameObject TheNotEnoughCoins;
    public Text[] CoinTextFields = new Text[0];
    public MeshRenderer Background;
    public AudioSource CoinAudioSource;

    public ParticleSystem CoinsEffect;

    /// <summary>
    /// Holds OffersPage's own PageColor while the buy-coins tint is applied; Color.white doubles as
    /// the "nothing saved" marker.
    /// </summary>
    private Color _oldColor = Color.white;

    /// <summary>
    /// A non-null _targetObject means a camera move is in progress; Update clears it after 1.6 s.
    /// </summary>
    SFBaitStorePage _targetObject;
    float _moveStartTime;

    SFShopManager _shopManager;
    /// <summary>
    /// _baseZ is the camera's starting depth, and Update places the camera at _baseZ - zpos*100
    /// during a move.
    /// </summary>
    float _baseZ;
    /// <summary>
    /// zpos chases 1 - t, so the camera first pulls back by up to about 100 units and then returns
    /// toward _baseZ as t reaches 1 after one second.
    /// </summary>
    float zpos;
    private SFBaitStorePage _currentPage;
    private SFBaitStorePage[] _pages;

    void Start()
    {
        SFDebug.Log("BaitStore start called");
        _shopManager = FindObjectOfType<SFShopManager>();
        _shopManager.AddBalanceChangedHandler(OnBalanceChanged);
        _baseZ = MainCamera.transform.position.z;
        Vector3 cameraPos = MainCamera.transform.position;
        // Snaps the camera over MainPage in x and y while keeping its own z, so the first frame
        // shows the main page without a move.
        MainCamera.transform.position = new Vector3(MainPage.transform.position.x, MainPage.transform.position.y, cameraPos.z);
        Background.sharedMaterial.SetColor("_Color", MainPage.PageColor);
        _currentPage = MainPage;

        _pages = new[] {MainPage, OffersPage, ShopPage, UpgradePage};
        // Every page stays active until this timer fires; after that only _currentPage is kept, so
        // a page the user has already moved to is spared.
        SFTimerManager.GetInstance().AddTimer(1.5f, HideInactivePages);
    }

    private void HideInactivePages()
    {
        foreach (var page in _pages)
	    {
	        if (page != _currentPage)
	        {
                page.gameObject.SetActive(false);
	        }
	    }
    }

    public void OnBalanceChanged(string currency, int amount, int amountAdded)
    {
        // Only gains above 10 are animated, while smaller gains, zero and negative changes just
        // write the new total. Example: amount 150 with amountAdded 100 animates the labels from
        // 50 to 150 over 1 s.
        if (amountAdded > 10)
        {
            float duration = 1.0f;

            SFTimerManager.GetInstance().AddAnimator(amount - amountAdded, amount, duration, AnimateCoinText);
            // After the same one second, this timer stops the coin sound and particles started
            // below.
            SFTimerManager.GetInstance().AddTimer(duration, AnimateCoinTextFinished);
        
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
            foreach (var coinTextField in CoinTextFields)
            {
                coinTextField.text = string.Empty + amount;    
            }   
        }		
    }

    private void AnimateCoinTextFinished()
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

    private void AnimateCoinText(float amount)
    {
        foreach (var coinTextField in CoinTextFields)
        {
            // The (int) cast truncates the animated float, so the labels show whole coins.
            coinTextField.text = string.Empty + (int)amount;
        }	
    }

    void Update()
    {
        // Escape on the main page (or with no page) leaves the store; on any other page it returns
        // to MainPage.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_currentPage == MainPage || _currentPage == null)
            {
                OnExitButtonClicked();
            }
            else
            {
                OnBackButtonClicked();
            }
        }
        if (_targetObject == null)
            return;

        // dest is the x/y gap between the camera and the page; z is zeroed because depth is
        // handled separately below.
        Vector3 dest = _targetObject.transform.position - MainCamera.transform.position;
        dest.z = 0;

        float totalTime = Time.time - _moveStartTime;

        // After 1.6 s the move ends wherever the camera is, and every page other than the target
        // is deactivated.
        if (totalTime > 1.6f)
        {
            _targetObject = null;
            HideInactivePages();
            return;
        }
		
		// Each frame the camera covers deltaTime*4 of the remaining gap, an exponential ease; at
		// 60 fps that is about 6.7% of the gap per frame.
		Vector3 pos = MainCamera.transform.position + dest * Time.deltaTime * 4;
		
		// t runs from 0 to 1 over the first second of the move and stays at 1 afterwards.
		float t = Mathf.Clamp(totalTime / 1.0f, 0, 1);
		zpos = Mathf.Lerp(zpos, 1-t, Time.deltaTime * 8);
		
		MainCamera.transform.position = new Vector3(pos.x , pos.y, _baseZ - zpos*100);
		
		Color col = Background.sharedMaterial.GetColor("_Color");		
		// Eases the background toward the target colour by a frame-scaled fraction. The clamp to 1
		// makes a very long frame snap to the colour instead of overshooting. Because this is
		// sharedMaterial, every renderer sharing it changes too.
		Background.sharedMaterial.SetColor("_Color", Color.Lerp(col, _targetObject.PageColor, Mathf.Clamp(Time.deltaTime*4, 0, 1)));
    }

    void MoveTo(SFBaitStorePage target, bool moveToBuyCurrencyPacks, bool startFresh = false)
    {
        // The page is activated before the move so it is visible while the camera travels to it.
        target.gameObject.SetActive(true);

        _currentPage = target;
        _targetObject = target;
        _moveStartTime = Time.time;

        // Only OffersPage rotates its item list on arrival.
        if (_currentPage != OffersPage)
            return;

        _currentPage.SwapList(startFresh);
    }

    public void OnGetFreeCoinsClicked(bool startFresh)
    {
        DisableNotEnoughCoins();

        // Restores the colour saved by OnBuyCoinsClicked. _oldColor itself is left set, so a later
        // buy-coins click does not save the tint as the original.
        if (_oldColor != Color.white)
        {
            OffersPage.PageColor = _oldColor;
        }

        // When already on OffersPage, this snaps the background to the restored colour instead of
        // waiting for Update's blend.
        if (_currentPage == OffersPage)
        {
            Background.sharedMaterial.SetColor("_Color", OffersPage.PageColor);            
        }
	
        if (! SFCyvaFenServer.GetInstance().IsRegistrationCompleted())
        {
            SFCyvaFenServer.GetInstance().SendCountryRequest();
        }

        MoveTo(OffersPage, moveToBuyCurrencyPacks: false, startFresh: startFresh);
    }

    private void DisableNotEnoughCoins()
    {
        if (TheNotEnoughCoins.activeInHierarchy)
        {
            TheNotEnoughCoins.SetActive(false);
        }
    }

    public void OnBuyCoinsClicked(bool startFresh)
    {
        // Saves the colour only the first time, so repeated buy-coins clicks keep the original
        // rather than the tint.
        if (_oldColor == Color.white)
            _oldColor = OffersPage.PageColor;

        // The buy-coins tint, given as RGB 251, 95, 59 scaled into the 0–1 range.
        OffersPage.PageColor = new Color(251f / 255, 95f / 255, 59f / 255, 1);
        MoveTo(OffersPage, true, startFresh);
    }

    public void OnShopButtonClicked()
    {
        MoveTo(ShopPage, moveToBuyCurrencyPacks: false);
    }

    public void OnUpgradeButtonClicked()
    {
        MoveTo(UpgradePage, moveToBuyCurrencyPacks: false);
    }

    public void OnBackButtonClicked()
    {
        DisableNotEnoughCoins();
        MoveTo(MainPage, moveToBuyCurrencyPacks: false);
    }

    public void OnNotEnoughCoinsBackButtonClicked()
    {
        DisableNotEnoughCoins();
    }

    public void OnExitButtonClicked()
    {
        Application.LoadLevel("test");
    }
}
