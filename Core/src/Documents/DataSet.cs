using System.Collections.Generic;

namespace Core.Documents
{
    public enum FieldType
    {
        Text,
        Image,
        Color
    }

    public class CardField
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class CardData
    {
        public string Id { get; set; }

        public List<CardField> Fields { get; set; } = new List<CardField>();
    }

    [Document(".dataset", "Data Set", "Data Sets")]
    public class DataSet : IDocument
    {
        public List<CardData> Cards { get; set; } = new List<CardData>();

        /// <summary>
        /// The type of each field of the cards, by key, since a card field holds only text.
        /// </summary>
        public Dictionary<string, FieldType> FieldTypes { get; set; } = new Dictionary<string, FieldType>();
    }
}
