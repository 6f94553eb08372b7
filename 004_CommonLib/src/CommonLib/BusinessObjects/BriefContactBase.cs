/*
 * Holds a contact's name, email and a list of phone numbers for XML serialization. Each field
 * starts empty, with null strings and an empty phone list, and is exposed through a plain
 * read/write property mapped to a named element.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace CommonLib.BusinessObjects {
	[Serializable]
	public class BriefContactBase	{
        public BriefContactBase()
        {
            _Name = null;
            _Email = null;
            // The list starts empty rather than null, so callers can add numbers straight away.
            _Phone = new ArrayList();
        }
        private string _Name;
        [XmlElement(ElementName="Name", IsNullable=false)]
        public string Name { 
            get {
                return _Name;
            }
            set {
                _Name = value;
            }
        }
        private string _Email;
        [XmlElement(ElementName="Email", IsNullable=false)]
        public string Email { 
            get {
                return _Email;
            }
            set {
                _Email = value;
            }
        }
        private ArrayList _Phone;
        /// <summary>
        /// With IsNullable false, a null list is left out of the XML instead of being written as a
        /// nil element.
        /// </summary>
        [XmlElement(ElementName="PhoneNumber", IsNullable=false)]
        public System.Collections.ArrayList Phone { 
            get {
                return _Phone;
            }
            set {
                _Phone = value;
            }
        }
        
	}
}
