using Briraria.Platform.Converter.Helpers;
using Briraria.Platform.Converter.Module.Converters;
using Briraria.Platform.Converter.Module.Logging;
using Briraria.Platform.Converter.Types;
using static System.Net.Mime.MediaTypeNames;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Briraria.Platform.Converter.Module.Controllers;
using Briraria.Platform.Converter.Module.Types;
using System.Drawing.Imaging;
using Microsoft.AspNetCore.Hosting;
using System.Net.NetworkInformation;

namespace Briraria.Platform.Converter.Module.Helpers;

public enum TypeFileMyOffice
{
    MsOffice,
    MyOfficeWord,
    MyOfficeExcel
}
