// 서버 응답 result 값
public static class ZErrorCode
{
	public const int RESULT_SUCCESS = 0;
}

public enum P31ErrorCode
{
	Success = 0,
}
