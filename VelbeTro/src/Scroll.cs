using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelbeTro
{
	/// <summary>
	/// Represents the serialized data for a scroll, with its sidebar sections and its images
	/// </summary>
	[XmlRoot("Scroll")]
	public class Scroll
	{
		/// <summary>
		/// XmlArray writes a wrapper element that holds one child element per list item.
		/// </summary>
		[XmlArray]
		public Sections Sections { get; set; }

		[XmlArray]
		public BookImages BookImages { get; set; }
	}

	/// <summary>
	/// Represents the array of exposition sections that go in the scroll sidebar
	/// </summary>
	[XmlRoot("Sections")]
	public class Sections : List<Section>
	{
	}

	/// <summary>
	/// Represents a single Section in the sidebar of the scroll, with a title and a text block
	/// </summary>
	[XmlRoot("Section")]
	public class Section
	{
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create sections when
		/// reading.
		/// </summary>
		public Section ()
		{
		}

		[XmlAttribute]
		public string Title { get; set; }

		[XmlElement]
		public string Text { get; set; }
	}

	/// <summary>
	/// Represents the array of BookImage objects which represent the images in the scroll
	/// </summary>
	[XmlRoot("BookImages")]
	public class BookImages : List<BookImage>
	{
	}
}
