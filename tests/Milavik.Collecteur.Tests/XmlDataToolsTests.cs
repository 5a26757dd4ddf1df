/*
 * Each test writes XML files into a fresh temporary folder and reads them through XmlDataTools.
 * The reads cover text and typed values of nodes and attributes, errors sent to an optional
 * StringWriter with default values returned, and multilingual texts held inline or in external
 * tables. Other tests cover local file lookup by culture, item name extraction, creating objects
 * from assembly and class names, and the TCP channel from Collecteur.xml. Dispose resets the
 * static culture and deletes the folder, so each test starts from the default culture.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Milavik.Collecteur;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    // Les cultures passent par une variable d'environnement du processus : ces tests restent dans une seule classe.
    public class XmlDataToolsTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets file names be appended by plain concatenation.
        /// </summary>
        private readonly string m_Dossier = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

        public XmlDataToolsTests()
        {
            Directory.CreateDirectory(m_Dossier);
        }

        public void Dispose()
        {
            XmlDataTools.CultureCourante = null;
            Directory.Delete(m_Dossier, true);
        }

        private string Ecrire(string nom, string contenu)
        {
            File.WriteAllText(m_Dossier + nom, contenu);
            return m_Dossier + nom;
        }

        [Fact]
        public void LectureDeValeurs_FichierNoeudEtAttribut()
        {
            string fichier = Ecrire("Config.xml", "<Config><Valeur>42</Valeur><Noeud Nombre=\"7\" Vide=\"\"/></Config>");
            StringWriter erreurs = new StringWriter();

            // LoadFile returns true and hands back the parsed document through out.
            Assert.True(XmlDataTools.LoadFile(fichier, out XmlDocument doc, erreurs));
            Assert.Equal("42", XmlDataTools.ReadNodeTextValue(fichier, "//Valeur", erreurs));
            Assert.Equal(42, XmlDataTools.ReadNodeTextValue<int>(fichier, "//Valeur", erreurs));
            Assert.Equal(42, XmlDataTools.ReadNodeValue<int>(doc, "//Valeur", erreurs));
            Assert.Equal("7", XmlDataTools.ReadAttributeTextValue(fichier, "//Noeud", "Nombre", erreurs));
            Assert.Equal(7, XmlDataTools.ReadAttributeValue<int>(fichier, "//Noeud", "Nombre", erreurs));
            Assert.Equal(7, XmlDataTools.ReadAttributeValue<int>(doc.SelectSingleNode("//Noeud"), "Nombre", erreurs));
            // Successful reads write nothing to the error writer.
            Assert.Equal("", erreurs.ToString());
        }

        [Fact]
        public void LectureDeValeurs_ErreursEcritesEtValeurParDefaut()
        {
            string fichier = Ecrire("Config.xml", "<Config><Noeud Vide=\"\"/></Config>");
            // A null writer is accepted.
            XmlDataTools.LoadFile(fichier, out XmlDocument config, null);
            XmlNode noeud = config.SelectSingleNode("//Noeud");

            StringWriter erreurs = new StringWriter();
            Assert.False(XmlDataTools.LoadFile(m_Dossier + "Absent.xml", out XmlDocument doc, erreurs));
            // A missing file gives false and a null document, and the error is prefixed with
            // "LoadFile - " and the path.
            Assert.Null(doc);
            Assert.StartsWith("LoadFile - " + m_Dossier + "Absent.xml - Erreur lors du chargement du fichier", erreurs.ToString());

            erreurs = new StringWriter();
            // A missing node makes the typed read return default(int), 0, and write the
            // node-not-found message.
            Assert.Equal(0, XmlDataTools.ReadNodeTextValue<int>(fichier, "//Absent", erreurs));
            Assert.Contains("Le noeud ://Absent n'a pas été trouvée", erreurs.ToString());

            erreurs = new StringWriter();
            // Reading an attribute of a missing node returns null.
            Assert.Null(XmlDataTools.ReadAttributeTextValue(fichier, "//Absent", "Nombre", erreurs));
            Assert.Contains("Noeud non trouvé : //Absent", erreurs.ToString());

            erreurs = new StringWriter();
            Assert.Equal(0, XmlDataTools.ReadAttributeValue<int>(noeud, "Nombre", erreurs));
            Assert.Contains("L'attribut Nombre du noeud Noeud n'a pas été trouvé", erreurs.ToString());

            // Une valeur vide n'est convertie, et l'erreur écrite, que s'il y a un StringWriter.
            Assert.Equal(0, XmlDataTools.ReadAttributeValue<int>(fichier, "//Noeud", "Vide", null));
            erreurs = new StringWriter();
            Assert.Equal(0, XmlDataTools.ReadAttributeValue<int>(fichier, "//Noeud", "Vide", erreurs));
            // The empty attribute fails conversion, and the error is prefixed with the XPath and
            // the attribute name.
            Assert.StartsWith("LoadAttr - //Noeud - Vide - ", erreurs.ToString());
        }

        [Fact]
        public void TextesMultilingues_InterneEtExterne()
        {
            // Titre has en and fr-FR expressions, Neutre has de and an empty culture, and Premier
            // has de only. Nom points to an external table through the XmlData: prefix, Repli has
            // a key but no table, and SansCle has no key.
            string fichier = Ecrire("Ihmp.xml",
                "<Ihmp>" +
                "<Titre ExpressionIhmpMultilangue=\"Interne\"><Expression Culture=\"en\">Title</Expression><Expression Culture=\"fr-FR\">Titre</Expression></Titre>" +
                "<Neutre ExpressionIhmpMultilangue=\"Interne\"><Expression Culture=\"de\">Nur</Expression><Expression Culture=\"\">Tous</Expression></Neutre>" +
                "<Premier ExpressionIhmpMultilangue=\"Interne\"><Expression Culture=\"de\">Nur</Expression></Premier>" +
                "<Nom ExpressionIhmpMultilangue=\"Externe\" Key=\"Bonjour\" StringTableFile=\"XmlData:\\Textes.fr-FR.xml\"/>" +
                "<Repli ExpressionIhmpMultilangue=\"Externe\" Key=\"Commun\"/>" +
                "<SansCle ExpressionIhmpMultilangue=\"Externe\"/>" +
                "</Ihmp>");
            Ecrire("Textes.fr-FR.xml", "<Textes><Bonjour>Bonjour</Bonjour></Textes>");
            Ecrire("Textes.xml", "<Textes><Commun>Commun</Commun></Textes>");
            // XmlDataPath is the folder where XmlData: and the Textes.xml fallback are resolved.
            XmlDataTools.XmlDataPath = m_Dossier;

            XmlDataTools.CultureCourante = "en-US";
            Assert.Equal("en-US", XmlDataTools.CultureCourante);
            // en-US has no exact expression and falls back to its parent culture en.
            Assert.Equal("Title", XmlDataTools.ReadNodeTextValue(fichier, "//Titre", null));
            XmlDataTools.CultureCourante = null;
            // Setting null restores CultureParDéfaut, which selects the fr-FR expression below.
            Assert.Equal(XmlDataTools.CultureParDéfaut, XmlDataTools.CultureCourante);
            Assert.Equal("Titre", XmlDataTools.ReadNodeTextValue(fichier, "//Titre", null));
            // When no culture matches, the empty-culture expression is used.
            Assert.Equal("Tous", XmlDataTools.ReadNodeTextValue(fichier, "//Neutre", null));
            // When there is no empty-culture expression either, the first expression is returned.
            Assert.Equal("Nur", XmlDataTools.ReadNodeTextValue(fichier, "//Premier", null));

            Assert.Equal("Bonjour", XmlDataTools.ReadNodeTextValue(fichier, "//Nom", null));
            // Without StringTableFile, the key is found in Textes.xml in XmlDataPath.
            Assert.Equal("Commun", XmlDataTools.ReadNodeTextValue(fichier, "//Repli", null));
            StringWriter erreurs = new StringWriter();
            // An external text without Key returns null and writes an error naming the XPath.
            Assert.Null(XmlDataTools.ReadNodeTextValue(fichier, "//SansCle", erreurs));
            Assert.Contains("//SansCle", erreurs.ToString());
        }

        [Fact]
        public void FindLocalFile_CultureCouranteParentsDefautPuisNu()
        {
            string aide = Ecrire("Aide.xml", "<Aide/>");
            Ecrire("Aide.fr.xml", "<Aide/>");
            Ecrire("Aide.en.xml", "<Aide/>");

            XmlDataTools.CultureCourante = "en-GB";
            // en-GB finds no Aide.en-GB.xml and takes the parent culture file Aide.en.xml.
            Assert.Equal(m_Dossier + "Aide.en.xml", XmlDataTools.FindLocalFile(aide));
            XmlDataTools.CultureCourante = "de-DE";
            // de-DE has no file for itself or its parent, so the default culture file Aide.fr.xml
            // is taken.
            Assert.Equal(m_Dossier + "Aide.fr.xml", XmlDataTools.FindLocalFile(aide));
            // Without any localized variant, the bare file name is returned.
            Assert.Equal(m_Dossier + "Seul.xml", XmlDataTools.FindLocalFile(Ecrire("Seul.xml", "<Seul/>")));
            Assert.Null(XmlDataTools.FindLocalFile(m_Dossier + "Absent.xml"));
        }

        [Fact]
        public void ExtractItemName_CoupeAuMarqueurSource()
        {
            // The name is cut at the <<Source>> marker, and a name without the marker comes back
            // unchanged.
            Assert.Equal("Temp", XmlDataTools.ExtractItemName("Temp<<Source>>A"));
            Assert.Equal("Temp", XmlDataTools.ExtractItemName("Temp"));
        }

        [Fact]
        public void CreateObject_ClasseTypeEtInterface()
        {
            string coeur = typeof(ArrayList).Assembly.FullName;
            StringWriter erreurs = new StringWriter();
            // The class name is matched ignoring case, created as the first type argument, and
            // checked against the second.
            Assert.IsType<ArrayList>(XmlDataTools.CreateObject<object, IList>(coeur, "system.collections.arraylist", erreurs));
            Assert.Equal("", erreurs.ToString());

            // An unknown assembly gives null and writes an error.
            Assert.Null(XmlDataTools.CreateObject<object, IList>("Assemblage.Absent", "Classe", erreurs));
            Assert.NotEqual("", erreurs.ToString());

            erreurs = new StringWriter();
            Assert.Null(XmlDataTools.CreateObject<object, IList>(coeur, "System.Absente", erreurs));
            Assert.Equal("Dans : " + coeur + " Classe non trouvée : System.Absente", erreurs.ToString());

            erreurs = new StringWriter();
            Assert.Null(XmlDataTools.CreateObject<object, IDisposable>(coeur, "System.Collections.ArrayList", erreurs));
            // A class that exists but lacks the interface gives null and names the missing
            // interface.
            Assert.Equal("System.Collections.ArrayList n'implémente pas l'interface IDisposable !", erreurs.ToString());
        }

        [Fact]
        public void LoadChannel_FichierLivreValeurInvalideEtAbsent()
        {
            // The Collecteur.xml copied next to the test build yields port 8085.
            Assert.Equal(8085, ParamDC.LoadChannel(AppContext.BaseDirectory, null));

            Ecrire("Collecteur.xml", "<Collecteur><Remoting TcpChannel=\"port\"/></Collecteur>");
            StringWriter erreurs = new StringWriter();
            // A non-numeric TcpChannel gives -1 and writes an error.
            Assert.Equal(-1, ParamDC.LoadChannel(m_Dossier, erreurs));
            Assert.NotEqual("", erreurs.ToString());
            // A missing Collecteur.xml also gives -1, and a null writer is accepted.
            Assert.Equal(-1, ParamDC.LoadChannel(m_Dossier + "Absent" + Path.DirectorySeparatorChar, null));
        }
    }
}
