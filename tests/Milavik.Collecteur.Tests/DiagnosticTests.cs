/*
 * Tests the Diagnostic tree. Most tests build a root with one child through Arbre, record
 * executions on the child, and check the results: parent links, per-type operation lists, failure
 * state at node, subtree and general level, acknowledgements, choice of the failure cause and
 * history compaction. Others check that failure lines reach the root's Output, including when two
 * children write at the same time. Operations are looked up by Id and type, and the last execution
 * of each decides whether it has failed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Milavik.Collecteur;
using Xunit;

namespace Milavik.Collecteur.Tests
{
    public class DiagnosticTests
    {
        /// <summary>
        /// Returns the root and hands back its single child through source; when output is null the
        /// root has no Output.
        /// </summary>
        private static Diagnostic Arbre(out Diagnostic source, StringWriter output = null)
        {
            Diagnostic racine = new Diagnostic("Collecteur", null) { Output = output };
            source = new Diagnostic("Source", null);
            racine.AddChild(source);
            return racine;
        }

        [Fact]
        public void Arbre_AjoutRechercheRetrait()
        {
            Diagnostic racine = Arbre(out Diagnostic source);
            // Adding a child that is already present must leave only one entry.
            racine.AddChild(source);

            Assert.Single(racine.Children);
            Assert.Same(racine, source.Parent);
            Assert.Same(source, racine.FindChild("Source"));
            Assert.Null(racine.FindChild("Autre"));
            // ToString lists the names from the root down, joined by " | ".
            Assert.Equal("Collecteur | Source", source.ToString());

            racine.RemoveChild(source);
            Assert.Empty(racine.Children);
        }

        [Fact]
        public void AddExecution_CreeLOperationParIdEtType_EtEcritLEchecDansLOutputDeLaRacine()
        {
            StringWriter output = new StringWriter();
            Arbre(out Diagnostic source, output);

            source.AddExecution("Lecture", TypeOperation.READWRITE, null);
            // The same Id with a different type creates a second operation, so operations are
            // keyed by Id and type together.
            source.AddExecution("Lecture", TypeOperation.CONNECTION, new ExecutionString("coupure"));

            Assert.Equal(2, source.ListOperations(TypeOperation.TOUTES).Count);
            Operation lecture = (Operation)Assert.Single(source.ListOperations(TypeOperation.READWRITE));
            Assert.False(lecture.EstEnEchec);
            // The failure line ends with the message, two spaces, then the node path and the
            // operation Id.
            Assert.EndsWith(" : coupure  | Collecteur | Source | Lecture" + Environment.NewLine, output.ToString());
            // The successful execution writes nothing, so the output holds exactly one line.
            Assert.Single(output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void EtatDEchec_NoeudArbreEtSynthese()
        {
            Diagnostic racine = Arbre(out Diagnostic source);
            source.AddExecution("Cnx", TypeOperation.CONNECTION, new ExecutionString("ko"));

            // EnEchec looks only at the node's own operations, and the root has none.
            Assert.False(racine.EnEchec(TypeOperation.TOUTES));
            Assert.True(source.EnEchec(TypeOperation.CONNECTION));
            // EnEchecRec also covers descendants but applies the type filter: the CONNECTION
            // failure does not show under READWRITE.
            Assert.True(racine.EnEchecRec(TypeOperation.CONNECTION));
            Assert.False(racine.EnEchecRec(TypeOperation.READWRITE));
            Assert.True(source.EnEchecGeneral(TypeOperation.CONNECTION));
            Assert.False(source.EnEchecGeneral(TypeOperation.READWRITE));

            // A later success on the same operation replaces its failed state, so every level
            // reports no failure.
            source.AddExecution("Cnx", TypeOperation.CONNECTION, null);
            Assert.False(racine.EnEchecRec(TypeOperation.TOUTES));
            Assert.False(racine.EnEchecGeneral(TypeOperation.TOUTES));
        }

        [Fact]
        public void Acquitter_FiltreRecursionEtToutesLesOperations()
        {
            Diagnostic racine = Arbre(out Diagnostic source);
            source.AddExecution("Cnx", TypeOperation.CONNECTION, new ExecutionString("ko"));
            source.AddExecution("Lec", TypeOperation.READWRITE, new ExecutionString("ko"));

            // With the recursion flag false, only the root's own operations are acknowledged and
            // the child's failure remains.
            racine.Acquitter(TypeOperation.CONNECTION, "vu", false);
            Assert.True(racine.EnEchecGeneral(TypeOperation.CONNECTION));

            racine.Acquitter(TypeOperation.CONNECTION, "vu", true);
            Operation cnx = (Operation)Assert.Single(source.ListOperations(TypeOperation.CONNECTION));
            // The acknowledgement is recorded as the operation's last execution and counts as a
            // success, while the READWRITE failure stays.
            Assert.IsType<ExecutionAcquittement>(cnx.LastExecution);
            Assert.False(racine.EnEchecGeneral(TypeOperation.CONNECTION));
            Assert.True(racine.EnEchecGeneral(TypeOperation.READWRITE));

            source.AcquitterToutesLesOpérations(TypeOperation.TOUTES, "tout");
            Assert.False(racine.EnEchecGeneral(TypeOperation.TOUTES));
            Assert.False(source.EnEchec(TypeOperation.TOUTES));
        }

        [Fact]
        public void AddExecution_DeuxNoeudsEnParallele_SyntheseEtOutputDeLaRacineIntacts()
        {
            StringWriter output = new StringWriter();
            Diagnostic racine = Arbre(out Diagnostic source, output);
            Diagnostic autre = new Diagnostic("Autre", null);
            racine.AddChild(autre);

            // Two long-running tasks each write to their own child, 20000 failure/success pairs on
            // distinct Ids, while sharing the root's Output.
            Task.WaitAll(Array.ConvertAll(new[] { source, autre }, noeud => Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < 20000; i++)
                {
                    noeud.AddExecution("Op" + i, TypeOperation.READWRITE, new ExecutionString("ko"));
                    noeud.AddExecution("Op" + i, TypeOperation.READWRITE, null);
                }
            }, TaskCreationOptions.LongRunning)));

            // Every operation ends with a success, so nothing in the tree is left in failure.
            Assert.False(racine.EnEchecGeneral(TypeOperation.TOUTES));
            // 2 nodes × 20000 failures give 40000 lines; successes write none, so a lost or merged
            // line changes the count.
            Assert.Equal(40000, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void GetExecutionCauseEchec_EchecPrecedentPuisLePlusAncien()
        {
            Diagnostic diag = new Diagnostic("Source", null);
            ExecutionString premier = new ExecutionString("a");
            diag.AddExecution("Cnx", TypeOperation.CONNECTION, premier);
            diag.AddExecution("Cnx", TypeOperation.CONNECTION, new ExecutionString("b"));
            // With two consecutive different failures on one operation, the expected cause is the
            // earlier one, a, not the latest b.
            Assert.Same(premier, diag.GetExecutionCauseEchec(TypeOperation.TOUTES));

            ExecutionString ancien = new ExecutionString("c") { Date = DateTime.Now.AddHours(-1) };
            diag.AddExecution("Lec", TypeOperation.READWRITE, ancien);
            // Across operations the oldest failure wins: c, dated an hour back, comes before a.
            Assert.Same(ancien, diag.GetExecutionCauseEchec(TypeOperation.TOUTES));
            // No operation of this type exists, so the cause is null.
            Assert.Null(diag.GetExecutionCauseEchec(TypeOperation.INSTANCIATION));
        }

        [Fact]
        public void Historique_CompacteLesRepetitionsEtGardeDix()
        {
            Diagnostic diag = new Diagnostic("Source", null);
            // Ok gets three identical successes and Meme three identical failures, interleaved.
            for (int i = 0; i < 3; i++)
            {
                diag.AddExecution("Ok", TypeOperation.READWRITE, null);
                diag.AddExecution("Meme", TypeOperation.READWRITE, new ExecutionString("x"));
            }
            for (int i = 0; i < 12; i++)
                diag.AddExecution("Suite", TypeOperation.READWRITE, new ExecutionString("e" + i));

            Operation ok = null, meme = null, suite = null;
            foreach (Operation op in diag.Operations)
            {
                if (op.Id == "Ok") ok = op;
                if (op.Id == "Meme") meme = op;
                if (op.Id == "Suite") suite = op;
            }
            // Three identical executions are compacted to two history entries.
            Assert.Equal(2, ok.History.Count);
            Assert.False(ok.EstEnEchec);
            Assert.Equal(2, meme.History.Count);
            diag.AddExecution("Meme", TypeOperation.READWRITE, null);
            Assert.False(meme.EstEnEchec);
            // Twelve distinct failures keep only the last ten: e0 and e1 are dropped, so the
            // history runs from e2 to e11.
            Assert.Equal(10, suite.History.Count);
            Assert.Equal("e2", suite.History[0].GetMessageErreur());
            Assert.Equal("e11", suite.LastExecution.GetMessageErreur());
            Assert.True(suite.EstEnEchec);
        }
    }
}
