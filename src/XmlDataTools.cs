using System;
using System.IO;
using System.Globalization;

using System.Xml;
using System.Xml.XPath;
using System.Reflection;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Outil de manipulation de fichier Xml pour récupérer une balise
    /// </summary>
    public class XmlDataTools
    {
        #region Définitions

        // >>> Fonctions statiques de récupération de valeur


        /// <summary>
        /// Culture par défaut pour les résultats (ressources et datasets)
        /// </summary>
        private static string s_CultureParDefaut = "fr-FR";

        /// <summary>
        /// chemin de la base
        /// </summary>
        public static string XmlDataPath;

        /// <summary>
        /// chemin des données spécifiques
        /// </summary>
        public static string SpecificDataPah;
        #endregion Définitions

        /// <summary>
        /// String peut contenir "<<Source>>" qui permet de faire un même nom d'élément
        /// ce qui va a l'encontre de l'unicité d'une clef, mais permet d'utiliser les mêmes
        /// attributs dans le cas de source différente. Cette méthode va retirer le "<<Source>>" 
        /// </summary>
        /// <param name="name">La chaine a examiner</param>
        /// <returns>La chaine amputée du "<<Source>>"</returns>
        public static string ExtractItemName(string name)
        {
            // Keeps everything before the first "<<Source>>". For example "Temp<<Source>>A" gives
            // "Temp", and a name without the marker comes back unchanged.
            int length = name.IndexOf("<<Source>>");
            if (length == -1)
                return name;
            else
                return name.Substring(0, length);
        }

        /// <summary>
        /// localise le (XmlData|Specific)Data
        /// </summary>
        /// <param name="path"></param>
        public static void LocatePath(ref string path)
        {
            if (path == null) return;

            // Plain text replacement of the "XmlData:\" and "SpecificData:\" prefixes. The static
            // paths must be set before the first call, and they must end with a separator, because
            // the backslash after each prefix is consumed.
            path = path.Replace("XmlData:\\", XmlDataPath);
            path = path.Replace("SpecificData:\\", SpecificDataPah);
        }

        /// <summary>
        /// Culture courante pouvant être utilisée pour les résultats
        /// </summary>
        public static string CultureCourante
        {
            get
            {
                // The culture is read from the process environment variable, so a setter call
                // changes the value seen by every thread of the process.
                string culture = Environment.GetEnvironmentVariable("LangueIhmp");
                if (string.IsNullOrEmpty(culture))
                    return s_CultureParDefaut;
                else
                    return culture;
            }
            set { Environment.SetEnvironmentVariable("LangueIhmp", value); }
        }

        /// <summary>
        /// Culture par défaut pour le client Ihmp
        /// </summary>
        public static string CultureParDéfaut
        {
            get { return s_CultureParDefaut; }
            set { s_CultureParDefaut = value; }
        }

        /// <summary>
        /// Recherche le fichier multilingue en partant du chemin indiqué
        /// </summary>
        /// <param name="_filePath">file path. Can't be null.</param>
        /// <returns>null if file could'nt be found</returns>
        public static string FindLocalFile(string _filePath)
        {
            // Lookup order is the current culture, then the default culture, then the invariant
            // culture, where the invariant step checks only the bare file name.
            string file = FindLocalFile(_filePath, CultureCourante);
            if (file != null)
                return file;

            file = FindLocalFile(_filePath, CultureParDéfaut);
            if (file != null)
                return file;

            file = FindLocalFile(_filePath, "");
            if (file != null)
                return file;

            return null;
        }

        /// <summary>
        /// Recherche le fichier multilingue en partant du chemin indiqué
        /// </summary>
        /// <param name="_filePath">File path. Can't be null</param>
        /// <param name="_culture">Culture to use</param>
        /// <returns>null if file could'nt be found</returns>
        private static string FindLocalFile(string _filePath, string _culture)
        {
            string fileWithoutLocale = Path.Combine(Path.GetDirectoryName(_filePath), Path.GetFileNameWithoutExtension(_filePath)); ;
            string extension = Path.GetExtension(_filePath);

            // Builds a format template with the culture slot left open. For example
            // "C:\d\Textes.xml" becomes "C:\d\Textes.{0}.xml", which gives "C:\d\Textes.fr-FR.xml"
            // and then "C:\d\Textes.fr.xml" as the loop walks up to parent cultures.
            string file = string.Format("{0}.{{0}}{1}", fileWithoutLocale, extension);
            // Throws CultureNotFoundException for an unknown culture name; no exception is caught
            // here.
            CultureInfo culture = CultureInfo.GetCultureInfo(_culture);
            do
            {
                string localeFile;
                // Only the invariant culture, whose name is empty, maps to the unsuffixed file.
                // The loop exits before reaching the invariant parent, so that case happens only
                // when the culture passed in is "".
                if (culture.Name == "")
                    localeFile = _filePath;
                else
                    localeFile = string.Format(file, culture.Name);

                if (File.Exists(localeFile))
                    return localeFile;

                culture = culture.Parent;
            }
            while (!string.IsNullOrEmpty(culture.Name));

            return null;
        }

        #region StringTable

        /// <summary>
        /// Lit la valeur d'un string table dans un fichier
        /// </summary>
        /// <param name="_filePath"></param>
        /// <param name="_entryTable"></param>
        /// <returns></returns>
        public static string ReadStringTableValue(string _filePath, string _entryTable)
        {
            // The entry is searched anywhere in the document by element name. A missing file or a
            // missing node both return null.
            string value = ReadNodeTextValue(_filePath, string.Format("//{0}", _entryTable), null);

            if (value == null)
            {
                string fileName = Path.GetFileNameWithoutExtension(_filePath);
                // Removes one more extension to get rid of a culture suffix. For example
                // "Textes.fr-FR" becomes "Textes", and the lookup retries in "Textes.xml".
                string fileNameWithoutLocate = Path.GetFileNameWithoutExtension(fileName);

                // Recursion ends because each call removes one dotted suffix, and a name without a
                // dot compares equal to itself.
                if (fileName != fileNameWithoutLocate)
                {
                    return ReadStringTableValue(string.Format("{0}{1}", Path.Combine(Path.GetDirectoryName(_filePath), fileNameWithoutLocate), Path.GetExtension(_filePath)), _entryTable);
                }
            }

            return value;
        }

        #endregion StringTable


        #region Xml

        /// <summary>
        /// Charge le fichier Xml en mémoire
        /// </summary>
        /// <param name="fileName">Le nom du fichier</param>
        /// <param name="doc">la référence du fichier chargé en xml</param>
        /// <returns>true en cas de succes, false sinon</returns>
        /// <exception cref="XmlDataToolsException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool LoadFile(string fileName, out XmlDocument doc, System.IO.StringWriter strWr)
        {
            try
            {
                // Errors are never thrown to the caller. They go to strWr when one is given, and
                // the method then returns false with doc set to null.
                return LoadFileOrThrow(fileName, out doc);
            }
            catch(Exception ex)
            {
                if (strWr != null)
                    strWr.Write ("LoadFile - " + fileName + " - " + ex.Message);
            }

            doc = null;
            return false;
         }

        private static bool LoadFileOrThrow(string fileName, out XmlDocument doc)
        {
            doc = new XmlDocument();
            // A null resolver stops the loading of external DTDs and entities referenced by the
            // file.
            doc.XmlResolver = null;
                 try
                {
                    doc.Load(fileName);
                    return true;
                }
                catch (Exception e)
                {
                    // Wraps the parser error so the message includes the file name. LoadFile
                    // catches it.
                    throw new XmlDataToolsException(fileName, e.Message, XMLDATAEXCEPTIONTYPE.LOAD_ERROR);
                }
        }

        /// <summary>
        /// Renvoie le texte d'un noeud dans un fichier Xml
        /// </summary>
        /// <param name="fileName">Le nom du fichier dans lequel ce trouve la balise</param>
        /// <param name="xPath">Le chemin XPath de la balise</param>
        /// <returns>le contenu textuel de la balise</returns>
        /// <exception cref="XmlDataToolsException"></exception>
        public static T ReadNodeTextValue<T>(string fileName, string xPath, System.IO.StringWriter strWr) 
            where T : IConvertible
        {
            XmlDocument doc;
            if (LoadFile(fileName, out doc, strWr))
                return ReadNodeValue<T>(doc, xPath, strWr);
            else
                return default ( T );
        }

        public static T ReadNodeValue<T>(XmlNode nodeXml, string xPath, System.IO.StringWriter strWr) 
            where T : IConvertible
        {
            string value =  ReadNodeTextValue(nodeXml, xPath, strWr);
            try
            {
                // Convert.ChangeType with a null value throws for value types, so a missing node
                // gives default(T) along with a logged error.
                return (T)System.Convert.ChangeType(
                    value,
                    typeof (T));                
            }
            catch (Exception ex)
            {
                if (strWr != null)
                    strWr.Write ("ReadNode - " + xPath + " - " + ex.Message);
            }
            return default(T);
        }

        public static string ReadNodeTextValue(string fileName, string xPath, System.IO.StringWriter strWr)
        {
            XmlDocument doc;
            if (LoadFile(fileName, out doc, strWr))
                return ReadNodeTextValue(doc, xPath, strWr);
            else
                return null;
        }

        /// <summary>
        /// read the value of a node 
        /// </summary>
        /// <param name="nodeXml"></param>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static string ReadNodeTextValue(XmlNode nodeXml, string xPath, System.IO.StringWriter strWr)
        {
            try
            {
                return ReadNodeTextValueOrThrow(nodeXml, xPath, strWr);
            }
            catch (Exception ex)
            {
                if (strWr != null)
                    strWr.Write("ReadNodeText - " + xPath + ex.Message);
            }
            return null;
        }

        private static string ReadNodeTextValueOrThrow(XmlNode _nodeXml, string _xPath, System.IO.StringWriter strWr)
        {
            // This exception is thrown inside the try of ReadNodeTextValue, so callers never see
            // it; they get null instead.
            if (_nodeXml == null)
                throw new ArgumentNullException("node");

            XmlNode node = _nodeXml.SelectSingleNode(_xPath);
            if (node == null)
            {
                if (strWr != null)
                {
                    Exception ex = new XmlDataToolsException(_nodeXml.BaseURI, _xPath, XMLDATAEXCEPTIONTYPE.BALISE_NOTFOUND);
                    strWr.Write("ReadNodeText - " + _xPath + ex.Message);
                }
                return null;
            }

            XmlAttribute attribute = null;
            if (node.Attributes != null)
                attribute = (XmlAttribute)node.Attributes.GetNamedItem("ExpressionIhmpMultilangue");

            // "Interne" means the translations are child Expression elements with a Culture
            // attribute. They are tried for the current culture, then the default culture, then
            // the invariant culture, and finally the text of the first child.
            if (attribute != null && attribute.Value == "Interne")
            {
                string value = ReadTrad(node, CultureCourante);

                if (value != null) return value;

                value = ReadTrad(node, CultureParDéfaut);

                if (value != null) return value;

                value = ReadTrad(node, "");

                if (value != null) return value;

                if (node.FirstChild == null) 
                    throw new XmlDataToolsException(_nodeXml.BaseURI, _xPath, XMLDATAEXCEPTIONTYPE.BALISE_NOTFOUND);

                return node.FirstChild.InnerText;
            }
            else if (attribute != null && attribute.Value == "Externe")
            {
                // "Externe" means the text lives in a separate string table file, selected with
                // the Key attribute.
                string expKey = ReadAttributeValue<String>(node, "Key", null);
                if (string.IsNullOrEmpty(expKey))
                    throw new XmlDataToolsException(node.BaseURI, _xPath, XMLDATAEXCEPTIONTYPE.BALISE_NOTFOUND);

                string path = ReadAttributeValue<String>(node, "StringTableFile", null);
                if (string.IsNullOrEmpty(path))
                {
                    // When the node has no StringTableFile attribute, the first node in the
                    // document that declares one is used instead. The XPath starts with "//", so
                    // the search covers the whole document and not only the node's ancestors.
                    string pathXPath = "//node()[@StringTableFile!=\"\" and @ExpressionIhmpMultilangue=\"Externe\"]";

                    XmlNode pathNode = node.SelectSingleNode(pathXPath);
                    // When pathNode is null, the attribute read logs to strWr or returns null, and
                    // the empty check that follows then throws.
                    path = ReadAttributeValue<String>(pathNode, "StringTableFile", null);
                }

                if (string.IsNullOrEmpty(path))
                    throw new XmlDataToolsException(node.BaseURI, _xPath, XMLDATAEXCEPTIONTYPE.BALISE_NOTFOUND);

                LocatePath(ref path);
                return ReadStringTableValue(path, expKey);
            }
            return node.InnerText;
        }

        private static string ReadTrad(XmlNode nodeXml, string _culture)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(_culture);

            do
            {
                // The culture name is inserted into the XPath without escaping. This works because
                // culture names contain no quotes.
                XmlNode expressionNode = nodeXml.SelectSingleNode(string.Format("Expression[@Culture='{0}']", culture.Name));
                if (expressionNode != null)
                    return expressionNode.InnerText;

                culture = culture.Parent;
            }
            while (!string.IsNullOrEmpty(culture.Name));

            return null;
        }


        /// <summary>
        /// Renvoi le contenu de l'attribut d'un noeud dans un fichier Xml
        /// </summary>
        /// <param name="nodeXml">La balise dans laquel se trouve l'attribut</param>
        /// <param name="attrName">Le nom de l'attribut</param>
        /// <returns>la valeur de l'attribut</returns>
        /// <exception cref="XmlDataToolsException"></exception>
        public static string ReadAttributeTextValue(string fileName, string xPath, string attrName, System.IO.StringWriter strWr)
        {
            XmlDocument doc;
            if (!LoadFile(fileName, out doc, strWr))
                return null;

            XmlNode node = doc.SelectSingleNode(xPath);
            if (node == null)
            {
                if (strWr != null)
                    strWr.Write(string.Format("Fichier : {0} - Noeud non trouvé : {1}", fileName, xPath));
                return null;
            }

            return ReadAttributeTextValue(node, attrName, strWr);
        }

        public static string ReadAttributeTextValue(XmlNode node, string attrName, System.IO.StringWriter strWr)
        {
            Exception ex = null;
            if (node == null)
                ex = new ArgumentNullException("node");
            if (node != null)
            {
                // node.Attributes is null for non-element nodes, and this call would then throw
                // NullReferenceException.
                XmlAttribute attribut = (XmlAttribute)node.Attributes.GetNamedItem(attrName);
                if (attribut == null)
                    ex = new XmlDataToolsException(node.BaseURI, attrName, node.Name, XMLDATAEXCEPTIONTYPE.ATTRIBUTE_NOTFOUND);
                else
                    return attribut.Value;
            }
            
            if (strWr != null)
                strWr.Write("ReadAttr - " + attrName + " - " + ex.Message);

            return null;
        }

        public static T ReadAttributeValue<T>(string fileName, string xPath, string attrName, System.IO.StringWriter strWr) 
            where T : IConvertible
        {
            string value = ReadAttributeTextValue(fileName, xPath, attrName, strWr);
            // With a logger present, an empty value still goes through conversion so that the
            // failure is recorded. Without one, it silently gives default(T).
            if (string.IsNullOrEmpty(value) && strWr == null)
                return default(T);

            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T)); 
            }
            catch (Exception ex)
            {
                if (strWr != null)
                    strWr.Write("LoadAttr - " + xPath + " - " + attrName + " - " + ex.Message);
                return default(T);
            }
        }

        public static T ReadAttributeValue<T>(XmlNode node, string attrName, System.IO.StringWriter strWr) where T : IConvertible
        {
            string value = ReadAttributeTextValue(node, attrName, strWr);
            // Same rule as the overload that takes a file path: conversion is attempted on an
            // empty value only when there is a writer to report the error.
            if (string.IsNullOrEmpty(value) && strWr == null)
                return default(T);

            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                if (strWr != null)
                    strWr.Write("ReadAttr -  - " + attrName + " - " + ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// Instancie un objet en tenant compte des parametres d'erreur
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assName"></param>
        /// <param name="className"></param>
        /// <returns></returns>
        public static T CreateObject<T, I>(string assName, string className, System.IO.StringWriter strWr) where T : class
        {
            Assembly assembly = null;
            try
            {
                // Every failure path returns null. The reason is written to strWr only when strWr
                // is not null.
                assembly = Assembly.Load(assName);
            }
            catch (Exception e)
            {
                if (strWr != null)
                    strWr.Write(e.Message);
                return null;
            }
            object objet = null;

            try
            {
                // The second argument makes the type-name lookup case-insensitive. An unknown
                // class name returns null, which the type check that follows rejects.
                objet = assembly.CreateInstance(className, true);
            }
            catch (Exception e)
            {
                if (strWr != null)
                    strWr.Write(assName + " - " + className + " - " + e.Message);
                return null;
            }

            if (typeof(T).IsInstanceOfType(objet) == false)
            {
                if (strWr != null)
                    strWr.Write("Dans : " + assName + " Classe non trouvée : " + className);
                return null;
            }

            if (typeof(I).IsInstanceOfType(objet) == false)
            {
                if (strWr != null)
                    strWr.Write(className + " n'implémente pas l'interface " + typeof(I).Name + " !");
                return null;
            }

            return objet as T;
        }

        #endregion Xml
    }
}
