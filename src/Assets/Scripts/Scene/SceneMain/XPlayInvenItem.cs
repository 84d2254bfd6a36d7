/// <summary>
/// Forwards a click to playPannel through SendMessage with functionName, passing itself so the
/// receiver can read itemID.
/// </summary>
public class XPlayInvenItem : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject playPannel;
    
    public ITEM_ID itemID;
    public string functionName = "OnClickInvenItem";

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
