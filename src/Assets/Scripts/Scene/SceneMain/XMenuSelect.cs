/*
 * Marks the chosen main menu category. SelectMenu moves this object and the select image to the
 * button's height, replays the scale tween and swaps label colours. Start selects the recommend
 * button, and each OnButton handler selects its own button.
 */
using UnityEngine;

public class XMenuSelect : MonoBehaviour
{
	public GameObject buttonHot;
	public GameObject buttonNew;
	public GameObject buttonAll;
	public GameObject buttonArtist;
	public GameObject buttonDifficult;
	public GameObject buttonFavor;
	public GameObject buttonRecommend;

	public GameObject selectImage;
	
	public Color normalColor	= new Color(0.643f, 0.788f, 1.000f);
	public Color selectColor	= Color.white;
	
	/// <summary>
	/// The label coloured as selected, kept so the next selection can restore its normal colour.
	/// </summary>
	UILabel preSelectLabel;
	
	void Awake()
	{
	
	}
	
	void Start()
	{
		SelectMenu(buttonRecommend);
	}
	
	void Update()
	{
	
	}
	
	public void OnButtonHot()
	{
		SelectMenu( buttonHot );
	}
	
	public void OnButtonNew()
	{
		SelectMenu( buttonNew );
	}
	
	public void OnButtonAll()
	{
		SelectMenu( buttonAll );
	}
	
	public void OnButtonArtist()
	{
		SelectMenu( buttonArtist );
	}
	
	public void OnButtonDifficult()
	{
		SelectMenu( buttonDifficult );
	}
	
	public void OnButtonRecommend()
	{
		SelectMenu( buttonRecommend );
	}
	
	public void OnButtonFavor()
	{
		SelectMenu( buttonFavor );
	}
	
	void SelectMenu( GameObject obj )
	{
		// Only the y position follows the button; x and z stay.
		transform.position = new Vector3( transform.position.x, obj.transform.position.y, transform.position.z );
		
		GetComponent<TweenScale>().enabled = true;
		// Reset before Play so the scale tween starts from the beginning on every selection.
		GetComponent<TweenScale>().Reset();
		GetComponent<TweenScale>().Play( true );
		
		if(preSelectLabel != null )
		{
			preSelectLabel.color = normalColor;
		}
		
		// Takes the first UILabel on the button or its children; a button without one leaves no
		// label highlighted.
		preSelectLabel = obj.GetComponentInChildren<UILabel>();
		if( preSelectLabel != null )
		{
			preSelectLabel.color = selectColor;	
		}
			
		// The select image also takes only the button's y position.
		Vector3 vec = selectImage.transform.position;
		vec.y = obj.transform.position.y;
		selectImage.transform.position = vec;
	}
}
