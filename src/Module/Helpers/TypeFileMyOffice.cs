/*
 * Lists three file kinds: MsOffice, MyOfficeWord and MyOfficeExcel.
 */
namespace Briraria.Platform.Converter.Module.Helpers;

public enum TypeFileMyOffice
{
    MsOffice,
    MyOfficeWord,
    MyOfficeExcel
}
