/*
 * Static helpers that move objects to and from XML with XmlSerializer, either through a file or
 * through a string, in both directions. Every helper catches exceptions. The file writer logs them
 * to standard error and returns false. The others return what they have so far without reporting
 * the error: default(T), an empty or partial string, or null.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace CompanyMngCommon.Utils
{
    public static class Xml
    {
        /// <summary>
        /// Serializes an object.
        /// </summary>
        /// <param name="serializableObject"></param>
        /// <param name="fileName"></param>
        public static bool SerializeObject<T>(T serializableObject, string fileName)
        {
            if (serializableObject == null) { return false; }

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // The runtime type, not T, drives serialization, so derived objects are written
                // with their own members.
                XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
                using (MemoryStream stream = new MemoryStream())
                {
                    serializer.Serialize(stream, serializableObject);
                    // Rewinds the stream so the document loads from the start of the serialized
                    // bytes. Save then writes the file, replacing any existing one.
                    stream.Position = 0;
                    xmlDocument.Load(stream);
                    xmlDocument.Save(fileName);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine("xml Error: \"" + ex.Message + "\" " + ex.HelpLink + ".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deserializes an xml file into an object
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static T DeSerializeObject<T>(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) { return default(T); }

            T objectOut = default(T);

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external resources referenced by the file are not loaded,
                // either here or in the reader below.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(fileName);
                string xmlText = xmlDocument.OuterXml;

                using (StringReader read = new StringReader(xmlText))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    using (XmlReader reader = new XmlTextReader(read) { XmlResolver = null })
                    {
                        objectOut = (T)serializer.Deserialize(reader);
                        reader.Close();
                    }

                    read.Close();
                }
            }
            catch (Exception)
            { }

            // A missing file, bad XML or a type mismatch all end here as default(T), the same
            // result as an empty file name.
            return objectOut;
        }

        public static string GetXMLFromObject(object o)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter tw = null;
            try
            {
                // A null o fails at GetType inside the try, so the method returns empty text.
                XmlSerializer serializer = new XmlSerializer(o.GetType());
                tw = new XmlTextWriter(sw);
                serializer.Serialize(tw, o);
            }
            catch (Exception)
            { }
            finally
            {
                sw.Close();
                if (tw != null)
                {
                    tw.Close();
                }
            }
            // StringWriter keeps its text after Close, so this returns whatever the serializer
            // wrote, which is partial or empty after an error.
            return sw.ToString();
        }


        /// <summary>
        /// Parses xml into a new object of objectType and returns it as Object, or null when the
        /// text is null or does not match the type.
        /// </summary>
        public static Object ObjectToXML(string xml, Type objectType)
        {
            StringReader strReader = null;
            XmlSerializer serializer = null;
            XmlTextReader xmlReader = null;
            Object obj = null;
            try
            {
                strReader = new StringReader(xml);
                serializer = new XmlSerializer(objectType);
                xmlReader = new XmlTextReader(strReader);
                xmlReader.XmlResolver = null;
                obj = serializer.Deserialize(xmlReader);
            }
            catch (Exception)
            { }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                if (strReader != null)
                {
                    strReader.Close();
                }
            }
            return obj;
        }
    }
}
