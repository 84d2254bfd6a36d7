/*
 * Fills an artist detail view from the artist record found by ID, setting the name and description
 * labels. An unknown ID only logs an error and leaves the view unchanged.
 */
using UnityEngine;

public class XArtistInfo : MonoBehaviour
{

    public UITexture texImage = null;
    public UILabel labelName = null;
    public UILabel labelDesc = null;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(int artistID)
    {
        var artistData = ZArtist.Find(artistID);

        if (artistData != null)
        {
            labelName.text = artistData.name;
            labelDesc.text = artistData.desc;
            // When the artist has no image, the texture already shown stays in place.
            if (artistData.texImage != null)
            {
                texImage.mainTexture = artistData.texImage;
            }
        }
        else
        {
            Debug.LogError("Can't found artist : " + artistID);
        }
    }
}
