// Stand-in for the Kingdee BOS platform: the XML serializer of metadata, and its binder.
using System.Xml.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Serialization
{
    public class DcxmlBinder
    {
        /// <summary>the domain model whose metadata is serialized, 0 for none</summary>
        public int DomainModelId { get; protected set; }
    }

    public class DcxmlSerializer
    {
        private readonly DcxmlBinder _binder;

        public DcxmlSerializer(DcxmlBinder binder)
        {
            _binder = binder;
        }

        /// <summary>a form's metadata as XML: the form, its entities with their tables, and their fields with their columns</summary>
        public string SerializeToString(object metadata, object baseMetadata)
        {
            BusinessInfo info = ((FormMetadata)metadata).BusinessInfo;
            XElement form = new XElement("FormMetadata", new XAttribute("DomainModel", _binder.DomainModelId), new XAttribute("Id", info.GetForm().Id), new XAttribute("Name", info.GetForm().Name.ToString()));
            foreach (Entity entity in info.Entrys)
            {
                XElement entityElement = new XElement("Entity", new XAttribute("Key", entity.Key), new XAttribute("Table", entity.TableName ?? ""));
                foreach (Field field in entity.Fields)
                {
                    entityElement.Add(new XElement("Field", new XAttribute("Key", field.Key), new XAttribute("Property", field.PropertyName), new XAttribute("Column", field.FieldName ?? "")));
                }
                form.Add(entityElement);
            }
            return form.ToString(SaveOptions.DisableFormatting);
        }
    }
}
