/*
 * Holds one book page as read from XML, with its scalar values as attributes and Text and Scroll
 * as child elements; StoryCarouselPage picks the page class from Type and uses Id as the page's
 * position.
 */
using System;
using System.Xml.Serialization;

namespace VelbeTro
{
	/// <summary>
	/// Represents the serialized data for a single page in a book
	/// </summary>
	[XmlRoot("BookPage")]
	public class BookPage
	{
		[XmlAttribute]
		public int Id { get; set; }

		[XmlAttribute]
		public int PageNumber { get; set; }

		[XmlAttribute]
		public PageType Type { get; set; }

		[XmlAttribute]
		public double AudioBegins { get; set; }

		[XmlAttribute]
		public string AudioFileName { get; set; }

		[XmlAttribute]
		public string ImageName { get; set; }

		[XmlAttribute]
		public TextScrollWidth TextScrollWidth { get; set; }

		[XmlElement]
		public string Text { get; set; }

		[XmlElement]
		public Scroll Scroll { get; set; }		
	}
} 
