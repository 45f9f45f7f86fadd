/*
 * Tags byte[] as an alias type whose set elements are AnsiChar.
 */
namespace Elrevia.Vcl
{
    using Elrevia.Delphi;
    
    [TAliasAttribute(typeof(byte[])), TSetElementTypeAttribute(typeof(Elrevia.Delphi.AnsiChar))]
    internal class ByteArraySetMarker : TUniqueTypeModifier
    {
    }
}
