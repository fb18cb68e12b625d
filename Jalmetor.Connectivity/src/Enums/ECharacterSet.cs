/*
 * Lists the three character sets a caller can choose from.
 */
namespace Jalmetor.Connectivity.Enums;

public enum ECharacterSet
{
    Ascii,
    Latin1,
    Utf8
}
