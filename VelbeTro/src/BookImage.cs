/*
 * String helpers for XML deserialization, truncation and formatting, plus a record whose three
 * values are read from XML attributes of a BookImage element.
 */
namespace VelbeTro
{
    using System;
    using System.IO;
	using Newtonsoft.Json;
	using System.Xml.Serialization;
	using System.Xml;

    public static class StringExtensions
	{
		/// <summary>
		/// Returns object although it casts to T, so callers must cast the result again.
		/// </summary>
		public static object FromAttributedXml<T>(this string xml)
		{
			var ser = new XmlSerializer(typeof(T));
			var sr = new StringReader(xml);
			return (T)ser.Deserialize(sr);
		}

		/// <summary>
		/// Cuts the string to maxLength characters, so "abcdef" with 3 gives "abc". Shorter strings
		/// are returned unchanged.
		/// </summary>
		public static string NormalizeLength(this string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

		public static string FormatWith(this string value, params object[] args)
		{	
			return string.Format(value, args);
		}
	}

    [XmlRoot("BookImage")]
	public class BookImage
	{
		[XmlAttribute]
		public Int32 Id { get; set; }

		[XmlAttribute]
		public String Title { get; set; }

		[XmlAttribute]
		public String File { get; set; }
	}
}
