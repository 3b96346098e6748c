/*
 * Defines the XmlSerializer model for one book. A Book root carries attribute values for the
 * title, images and gem number and a heart message element. It also holds three lists: quiz
 * questions with their answers, arks with a page number and message, and book pages. Each list
 * type derives from List<T> with a public parameterless constructor, which XmlSerializer needs to
 * create and fill it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelbeTro
{
	[XmlRootAttribute(ElementName = "Book", Namespace = "")]
	public class Book
	{
		[XmlAttributeAttribute]
		public string Title { get; set; }

		[XmlAttributeAttribute]
		public string CoverImage { get; set; }

		[XmlAttributeAttribute]
		public string BackgroundImage { get; set; }

		[XmlAttributeAttribute]
		public int Gem { get; set; }

		[XmlAttributeAttribute]
		public string GemImage { get; set; }

		[XmlElementAttribute]
		public string HeartMessage { get; set;}

		/// <summary>
		/// XmlArray writes the list as a wrapper element named after the property, with one child
		/// per item named after the item type, e.g. &lt;Quiz&gt;&lt;QuizQuestion
		/// .../&gt;&lt;/Quiz&gt;.
		/// </summary>
		[XmlArrayAttribute]
		public Quiz Quiz { get; set; }

		[XmlArrayAttribute]
		public Arks Arks { get; set; }

		[XmlArrayAttribute]
		public BookPages BookPages { get; set; } 
	
	}


	/// <summary>
	/// XmlRoot here only names the element when a Quiz is serialized on its own. Inside Book, the
	/// property's XmlArray sets the name.
	/// </summary>
	[XmlRootAttribute("Quiz")]
	public class Quiz : List<QuizQuestion> 
	{
		public Quiz() { }
	}

	[XmlRootAttribute("QuizQuestion")]
	public class QuizQuestion 
	{
		[XmlAttributeAttribute]
		public int Id {get;set;}

		[XmlElementAttribute]
		public Question Question{ get; set; }

		[XmlArrayAttribute]
		public Answers Answers { get; set; }
	}

	[XmlRootAttribute("Question")]
	public class Question
	{
		[XmlAttributeAttribute]
		public int Id {get;set;}

		[XmlAttributeAttribute]
		public string Text{ get; set; }

		[XmlAttributeAttribute]
		public string CorrectAnswer{ get; set; }
	}


	[XmlRootAttribute("Answers")]
	public class Answers : List<Answer> 
	{
		public Answers() { }
	}

	[XmlRootAttribute("Answer")]
	public class Answer
	{
		/// <summary>
		/// Answer ids are strings, the same type as Question.CorrectAnswer.
		/// </summary>
		[XmlAttributeAttribute]
		public string Id {get;set;}

		[XmlAttributeAttribute]
		public string Text {get;set;}
	}

	[XmlRootAttribute("Arks")]
	public class Arks : List<Ark> 
	{	
		public Arks() { }
	}

	[XmlRootAttribute("Ark")]
	public class Ark
	{
		[XmlAttributeAttribute]
		public int Id {get;set;}
		
		[XmlAttributeAttribute]
		public int ShowOnPage { get; set; }

		[XmlElementAttribute]
		public string Message { get; set; }
	}

	/// <summary>
	/// The root name is "Pages", not the class name. Within Book, the BookPages property's XmlArray
	/// names the wrapper "BookPages".
	/// </summary>
	[XmlRootAttribute("Pages")]
	public class BookPages: List<BookPage>
	{
		public BookPages() { }
	}
}
