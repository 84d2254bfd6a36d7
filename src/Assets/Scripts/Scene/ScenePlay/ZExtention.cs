// 확장 함수 모음: XNoteManager 가 using 하지만 쓰는 것은 없다.
namespace ZExtention
{
}
