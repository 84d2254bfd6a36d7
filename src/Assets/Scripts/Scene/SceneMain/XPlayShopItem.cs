/// <summary>
/// Forwards a click to playPannel through SendMessage with functionName, passing itself;
/// itemImageName reads the attached sprite's name.
/// </summary>
public class XPlayShopItem : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject playPannel;
    public ITEM_ID itemID;
    public string functionName = "OnClickShopItem";
    public string itemImageName
    {
		get { return GetComponent<UISprite>().spriteName; }
    }

    private void Awake()
    {
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnClick()
    {
        this.playPannel.SendMessage(this.functionName, this);
    }
}
