using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Fendavel.MInfraIS2.Info;

namespace MInfraIS2Mgmt.MIOBDatabase
{
    /// <summary>
    /// Ties one object to its XML file: Init binds the file, Save and Delete act on it. The reads
    /// catch nothing, so a file that is no stored object throws to the caller.
    /// </summary>
    public class PersitObject<CMIOB> where CMIOB : CMIOB_BaseOb
    {
        public CMIOB _CMIOB_Obj;
        private string m_FileName;
        private static readonly XmlSerializer m_Serializer = new XmlSerializer(typeof(CMIOB));

        public void Init(string FName)
        {
            m_FileName = FName;
        }

        /// <summary>
        /// Writes _CMIOB_Obj to the bound file, replacing what was there.
        /// </summary>
        public void Save()
        {
            using (FileStream fs = new FileStream(m_FileName, FileMode.Create))
            {
                m_Serializer.Serialize(fs, _CMIOB_Obj);
            }
        }

        public void Delete()
        {
            File.Delete(m_FileName);
        }

        public CMIOB_BaseOb ReadCMIOBfromFile(string FName)
        {
            using (FileStream fs = new FileStream(FName, FileMode.Open, FileAccess.Read))
            {
                return (CMIOB_BaseOb)m_Serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Loads the file into an XmlDocument and deserializes it from there; reads what Save wrote.
        /// </summary>
        public CMIOB_BaseOb ReadCMIOBfromXMLFile(string FName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FName);
            using (XmlNodeReader reader = new XmlNodeReader(doc))
            {
                return (CMIOB_BaseOb)m_Serializer.Deserialize(reader);
            }
        }
    }
}
