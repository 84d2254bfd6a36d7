/*
 * Each enable moves the center object and up to six decide objects to XDecideRing's positions,
 * skipping null entries.
 */
using UnityEngine;

public class XReplaceDecidePos : MonoBehaviour
{
	public GameObject centerObj;
	public GameObject[] decideObj = new GameObject[ 6 ];


	void OnEnable()
	{
		if( centerObj != null )
		{
			centerObj.transform.localPosition = XDecideRing.GetDecideCenter();
		}
		for( int i = 0; i < 6; ++i )
		{
			if( decideObj[ i ] != null )
			{
				decideObj[ i ].transform.localPosition = XDecideRing.GetDecidePos( i );
			}
		}
	}   
}
