/*
 * Defines the XmlSerializer shape of a story catalogue: a StoryGroups list of StoryGroup elements,
 * each holding a Stories array of Story elements. Scalar properties are written as XML attributes,
 * so StoryGroupItem must be a type the serializer can render as attribute text. Story keeps
 * Android locations and part counts beside the general ones. Each XmlRoot name applies only when
 * its type is the document root.
 */
namespace VelbeTro
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRootAttribute("StoryGroups")]
    public class StoryGroups : List<StoryGroup>
    {
    }

    [XmlRootAttribute("StoryGroup")]
    public class StoryGroup
    {
        [XmlAttribute]
        public StoryGroupItem Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlArray]
        public Stories Stories { get; set; }
    }

    [XmlRootAttribute("Stories")]
    public class Stories : List<Story>
    {
    }

    [XmlRootAttribute("Story")]
    public class Story
    {
        [XmlAttribute]
        public int StoryId { get; set; }

        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string DisplayText { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Available { get; set; }

        [XmlAttribute]
        public bool IsEmbedded { get; set; }

        [XmlAttribute]
        public string PurchaseProductId { get; set; }

        [XmlAttribute]
        public string StoryScrollImage { get; set; }

        [XmlAttribute]
        public string BookLocation { get; set; }

        [XmlAttribute]
        public int DownloadParts { get; set; }

        [XmlAttribute]
        public string AndroidBookLocation { get; set; }

        [XmlAttribute]
        public int AndroidDownloadParts { get; set; }
    }
}
