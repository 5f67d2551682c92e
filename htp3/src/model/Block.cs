/*
 * Describes one node of a block tree for XmlSerializer: id and length become child elements, type
 * and mimetype become attributes, and children nest as block elements inside a blocks wrapper
 * element. The Blocks setter is the only validation, and IsParent reads the state that setter
 * guards.
 */
using System;
using System.Xml;
using System.Web;
using System.Xml.Serialization;

namespace htp3.model
{
    public class Block
    {
        private byte[] id;
        private string type;
        private string mimeType;
        private long length;
        private Block[] blocks;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public Block()
        {
        }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text by default.
        /// </summary>
        [XmlElementAttribute(ElementName = "id")]
        public byte[] Id
        {
            set
            {
                this.id = value;
            }
            get
            {
                return this.id;
            }
        }

        [XmlAttribute(AttributeName = "type")]
        public string Type
        {
            set
            {
                this.type = value;
            }
            get
            {
                return this.type;
            }
        }

        [XmlAttribute(AttributeName = "mimetype")]
        public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        }


        [XmlElementAttribute(ElementName = "length")]
        public long Length
        {
            set
            {
                this.length = value;
            }
            get
            {
                return this.length;
            }
        }

        [XmlArrayAttribute(ElementName = "blocks")]
        [XmlArrayItemAttribute(ElementName = "block")]
        public Block[] Blocks
        {
            // An array of zero or one element throws, so any child set stored here holds at least
            // two blocks.
            set
            {
                //assigning a sub block set, with with only one element makes
                //little sense
                if (!(value.Length > 1))
                    throw new Exception("Cannot assign a sub block range with only one block");
                this.blocks = value;
            }
            get
            {
                return this.blocks;
            }
        }

        /// <summary>
        /// Is this a parent block - sub-tree may still be null
        /// </summary>
        public bool IsParent
        {
            get
            {
                // Because the setter rejects arrays shorter than two, a non-null field already
                // implies more than one child, and the length test repeats that rule.
                return this.blocks != null && this.blocks.Length>1;
            }
        }
    }
}
