/*
 * Builds a root diagnostic with one child and points the root's Output at a StringWriter. It
 * records a successful connection and a failed read on the child, then prints the captured text,
 * the general failure state and the failure cause. It acknowledges every operation and prints the
 * state again. Last, it reads the TCP channel from the application folder and probes a process by
 * module name.
 */
using System;
using System.IO;
using Milavik.Collecteur;
using Win32Application;

namespace Milavik.Collecteur.Example
{
    /// <summary>
    /// Exemple : un arbre de diagnostic, le canal du Collecteur.xml voisin, et un processus par son nom de module.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            StringWriter output = new StringWriter();
            Diagnostic collecteur = new Diagnostic("Collecteur", null);
            // Only the root gets an Output; failure lines recorded on the child are written there.
            collecteur.Output = output;
            Diagnostic source = new Diagnostic("Source1", null);
            // The child is attached before any execution is added, so the failure written by
            // AddExecution reaches the root's Output.
            collecteur.AddChild(source);

            // A null execution records a success, so only the later read counts as a failure.
            source.AddExecution("Connexion", TypeOperation.CONNECTION, null);
            source.AddExecution("Lecture", TypeOperation.READWRITE,
                new ExecutionString("Source injoignable", IdCodesRemedes.s_SourceDeconnecte));

            Console.Write(output.ToString());
            Console.WriteLine("EnEchecGeneral : {0}", collecteur.EnEchecGeneral(TypeOperation.TOUTES));
            // GetExecutionCauseEchec returns null when no operation of the given type has failed;
            // here the read failure is found.
            Execution cause = source.GetExecutionCauseEchec(TypeOperation.TOUTES);
            Console.WriteLine("Cause de l'échec : {0} (code {1})", cause, cause.CodeErreur);

            // The acknowledgement runs from the root, so the child's failed read is cleared and
            // the second state print reflects that.
            collecteur.AcquitterToutesLesOpérations(TypeOperation.TOUTES, "Vu par l'opérateur");
            Console.WriteLine("EnEchecGeneral après acquittement : {0}", collecteur.EnEchecGeneral(TypeOperation.TOUTES));

            StringWriter erreurs = new StringWriter();
            // LoadChannel returns the port number, or -1 when the file or value cannot be read,
            // with the reason written to erreurs.
            Console.WriteLine("Canal TCP : {0} {1}", ParamDC.LoadChannel(AppContext.BaseDirectory, erreurs), erreurs);

            // Without an argument the probe uses this program's own file name, so at least one
            // matching process exists.
            string module = args.Length > 0 ? args[0] : Path.GetFileName(Environment.ProcessPath);
            // IsProcessRunning returns the pid of a matching process, or 0 when none is found.
            Console.WriteLine("IsProcessRunning({0}) : {1}", module, Win32.IsProcessRunning(module));
            Console.WriteLine("BringToTheTop({0}) : {1}", module, Win32.BringToTheTop(module, "", Win32.SW_RESTORE));
        }
    }
}
