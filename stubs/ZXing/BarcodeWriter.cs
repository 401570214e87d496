// Stand-in for the non-generic ZXing.BarcodeWriter of ZXing's Unity build, written from its callers: the package's generic writer already gives Format, Options and Encode.
namespace ZXing
{
    public class BarcodeWriter : BarcodeWriterGeneric
    {
    }
}
