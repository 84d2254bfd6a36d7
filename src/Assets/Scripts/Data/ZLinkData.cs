//-------------------------------------------------
// Link Node
//-------------------------------------------------
public class ZLinkData
{
#region variable
	//------------------------------------------------
	public NoteKey iKey;					// 노드 종류
	public short iData;						// 처리를 위한 데이터,  보통 복잡한 노드 제외하고 키(Key) 인덱스
	public float fPlayTime;					// 음악 시간
	public float fFlashTime;				// 시작노트인 경우 총앞에 밀려나와 보이기 시작하는 시간
	public ZLinkData nextLink;				// 다음 노드
#endregion


#region method

	// 링크 시간 차 //////////////////////////////////////////////////////////
	public float LinkTime
	{
		get
		{
			// Last node has no gap and gives 0.
			if(nextLink != null) { return nextLink.fPlayTime - fPlayTime; }
			return 0;
		}
	}
	
	
	// 링크 갯수 //////////////////////////////////////////////////////////
	public int LinkCount
	{
		get
		{
			// Counts only nodes after this one, so a lone node gives 0.
			int iCount = 0;
			ZLinkData linkData = this.nextLink;
			while(linkData != null)
			{
				iCount++;
				linkData = linkData.nextLink;
			}
			return iCount;
		}
	}
	
	
	// 이 노드부터 다음 노드까지의 연결시간 //////////////////////////////////////////////////////////
	public float TotalLinkTime
	{
		get
		{
			float fTime = 0;
			// Differences telescope to last fPlayTime minus this fPlayTime, e.g. times 1.0, 1.5,
			// 2.5 give 1.5; the chain must end in null.
			ZLinkData linkData = this;
			while(linkData != null)
			{
				fTime += linkData.LinkTime;
				linkData = linkData.nextLink;
			}
			return fTime;
		}
	}

#endregion
}
