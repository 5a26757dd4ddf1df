/*
 * Checks the Execution types and the small data classes around them. A null message means success,
 * while a message or code marks a failure. The writer-backed execution changes state as text is
 * written, and an acknowledgement counts as a success. The tests also cover SameAs, equality and
 * text of Evolution, the message built for each XmlDataToolsException kind, and how DiagDC keeps
 * its children.
 */
using System;
using System.Collections;
using Milavik.Collecteur;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    public class ExecutionTests
    {
        [Fact]
        public void Resultats_TextesEtCodes()
        {
            // A null message makes the execution a success.
            ExecutionString reussie = new ExecutionString(null);
            Assert.True(reussie.AReussi());
            Assert.Equal("Réussite", reussie.GetResultatAsString());
            Assert.StartsWith("Exécution réussie le ", reussie.ToString());

            ExecutionString echec = new ExecutionString("panne", IdCodesRemedes.s_SourceDeconnecte);
            Assert.False(echec.AReussi());
            Assert.Equal("Echec", echec.GetResultatAsString());
            Assert.Equal(IdCodesRemedes.s_SourceDeconnecte, echec.CodeErreur);
            Assert.StartsWith("Exécution échouée le ", echec.ToString());
            Assert.EndsWith(" : panne", echec.ToString());

            // ExecutionStringWriter starts as a success; writing text to its StringWriter turns it
            // into a failure whose message is that text.
            ExecutionStringWriter ecrite = new ExecutionStringWriter();
            Assert.True(ecrite.AReussi());
            ecrite.StringWriter.Write("err");
            ecrite.CodeErreur = IdCodesRemedes.s_ErreurExportXml;
            Assert.False(ecrite.AReussi());
            Assert.Equal("err", ecrite.GetMessageErreur());
            // The code set on the writer-backed type is read back the same through the base
            // Execution type.
            Assert.Equal(IdCodesRemedes.s_ErreurExportXml, ((Execution)ecrite).CodeErreur);

            // An acknowledgement passes AReussi and keeps its text as the message.
            ExecutionAcquittement acquittement = new ExecutionAcquittement("vu");
            Assert.True(acquittement.AReussi());
            Assert.Equal("Acquittement", acquittement.GetResultatAsString());
            Assert.Equal("vu", acquittement.GetMessageErreur());
        }

        [Fact]
        public void SameAs_EtatEtMessage()
        {
            // SameAs compares success state and message only; the differing code does not matter.
            Assert.True(new ExecutionString("panne").SameAs(new ExecutionString("panne", "code")));
            Assert.False(new ExecutionString("panne").SameAs(new ExecutionString("autre")));
            Assert.False(new ExecutionString(null).SameAs(new ExecutionString("panne")));
        }

        [Fact]
        public void Evolution_EgaliteEtTexte()
        {
            DateTime date = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Local);
            Evolution valeur = new Evolution(date.ToFileTime(), 12, (short)Evolution.eQuality.Good);

            // The file-time and DateTime constructors give equal values, and eQuality.Good is the
            // same quality as 0xC0, printed as 192.
            Assert.True(valeur.Equals(new Evolution(date, 12, 0xC0)));
            // The same date and value with another quality is not equal.
            Assert.False(valeur.Equals(new Evolution(date, 12, 0x40)));
            // A null value still compares equal to itself, and ToString prints it as null.
            Evolution vide = new Evolution(date, null, 0);
            Assert.True(vide.Equals(vide));
            Assert.StartsWith("Valeur=12  Date=", valeur.ToString());
            Assert.EndsWith("Qualité=192", valeur.ToString());
            Assert.StartsWith("Valeur=null", vide.ToString());
        }

        [Fact]
        public void XmlDataToolsException_MessageSelonLeType()
        {
            XmlDataToolsException chargement = new XmlDataToolsException("f.xml", "illisible", XMLDATAEXCEPTIONTYPE.LOAD_ERROR);
            Assert.Equal("f.xml", chargement.FileName);
            Assert.Equal("Erreur lors du chargement du fichier : f.xml.\nillisible", chargement.Message);
            // For BALISE_NOTFOUND the second argument is the XPath, and the message ends with a
            // newline.
            Assert.Equal("Le noeud ://A n'a pas été trouvée dans le fichier : f.xml.\n",
                new XmlDataToolsException("f.xml", "//A", XMLDATAEXCEPTIONTYPE.BALISE_NOTFOUND).Message);
            // The four-argument constructor takes the attribute name, then the node name.
            Assert.Equal("L'attribut Port du noeud Remoting n'a pas été trouvé dans le fichier : f.xml",
                new XmlDataToolsException("f.xml", "Port", "Remoting", XMLDATAEXCEPTIONTYPE.ATTRIBUTE_NOTFOUND).Message);
        }

        [Fact]
        public void DonneesIhmp_TexteEtCopieDesEnfants()
        {
            DateTime date = new DateTime(2024, 1, 2, 3, 4, 5);
            ExecutionDC execution = new ExecutionDC(date, IdCodesRemedes.s_AssembliesErreur, "panne", "Echec", false);
            // ExecutionDC prints the date in general format, " : ", then the result text.
            Assert.Equal(date.ToString("G") + " : Echec", execution.ToString());

            ArrayList enfants = new ArrayList { new OpDC("Cnx", TypeOperation.CONNECTION, true) };
            DiagDC diag = new DiagDC("Source", "remedes.xml", enfants);
            enfants.Add(new DiagDC("Autre", null, new ArrayList()));
            diag.Children.Clear();
            // The DiagDC added later does not appear, and clearing Children leaves the OpDC. So
            // the constructor copied the list and Children returns a fresh copy.
            Assert.True(((OpDC)Assert.Single(diag.Children)).EstEnEchec);
        }
    }
}
