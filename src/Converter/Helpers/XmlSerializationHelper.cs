/*
 * Opens the file and deserializes its XML into T; the stream is closed when the method returns,
 * even if deserializing throws.
 */
using System.Xml.Serialization;

namespace Briraria.Platform.Converter.Helpers;

public static class XmlSerializationHelper
{
    public static T DeserializeFromFile<T>(string fileName)
    {
        using var stream = File.OpenRead(fileName);
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }
}
