using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Milavik.Collecteur.Properties;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Description résumée de Diagnostique.
    /// </summary>
    public class Diagnostic
    {
        protected ArrayList m_Children;

        public IEnumerable Operations
        {
            get { return m_Operations.Values; }
        }
        /// <summary>
        /// Map permettant de retrouver les opérations de manière efficace
        /// </summary>
        private Dictionary<string, Operation> m_Operations = new Dictionary<string, Operation>();

        protected Diagnostic m_Parent;
        public Diagnostic Parent
        { get { return m_Parent; } }

        protected string m_Nom;
        public string Nom
        { get { return m_Nom; } }

        protected StringWriter m_Output;
        public StringWriter Output
        {
            // Reads always go to the root's writer. The setter changes only this node's field, so
            // setting it on a child has no effect on reads.
            get { return GetRoot().m_Output; }
            set { m_Output = value; }
        }
        protected TypeOperation m_DiagStateFiltre = TypeOperation.TOUTES;

        private string m_FileRemede;
        public ArrayList Children
        {
            get { return new ArrayList(m_Children); }
        }
        public string FileRemede
        {
            get { return m_FileRemede; }
            set { m_FileRemede = value; }
        }

        private Diagnostic m_root;
        private List<Operation> m_listSynthese;


        #region Constructeur
        public Diagnostic(string nom, string fileRemede)
        {
            m_Nom = nom;
            m_FileRemede = fileRemede;
            m_Children = new ArrayList();
            m_Parent = null;
        }
        #endregion Constructeur

        // méthodes de debug
        public override string ToString()
        {
            string path = "";
            if (m_Parent != null)
                path = m_Parent.ToString() + " | ";

            return path + m_Nom;
        }

        private Diagnostic GetRoot()
        {
            // The root is cached only for nodes that have a parent. If a node is attached to a
            // different parent later, a root already cached here is not refreshed.
            if (m_root == null)
            {
                if (m_Parent == null)
                    return this;

                m_root = m_Parent.GetRoot();
            }
            return m_root;
        }

        public void AddExecution(string operationId, TypeOperation typeOperation, Execution executionToAdd)
        {
            string outputStr = null;

            // permet d'empêcher les accès concurrents
            lock (this)
            {
                // vérification que l'operation en question n'existe pas déjà
                Operation optmp = null;
                // The key combines the id and the type, such as "Lecture#ACQUISITION", so the same
                // id with different types gives separate operations.
                string op = string.Format("{0}#{1}", operationId, typeOperation);
                if (!m_Operations.TryGetValue(op, out optmp))
                {
                    optmp = new Operation(this, operationId, typeOperation);
                    m_Operations.Add(op, optmp);
                }

                // on marque une execution au niveau global pour identifier les operations en echec
                this.GetRoot().UpdateSynthese(optmp, (executionToAdd == null) || (executionToAdd.AReussi()));

                // ajout de l'execution
                optmp.AddExecution(executionToAdd);

                if (Output != null)
                    if (executionToAdd != null)
                        if (!executionToAdd.AReussi())
                        {
                            outputStr = string.Format("{0}  | {1}", executionToAdd, optmp);
                        }
            }

            // permet de ne pas empêcher le reste des opérations d'écriture à cause du writeLine blocant
            if (!String.IsNullOrEmpty(outputStr))
                lock (Output)
                    Output.WriteLine(outputStr);
        }

        /// <summary>
        /// Utilisé pour maitenir une liste des operations en echec remontant du plus haut niveau.
        /// </summary>
        /// <param name="opToAdd"></param>
        /// <param name="aRéussi"></param>
        private void UpdateSynthese(Operation opToAdd, bool aRéussi)
        {
            // l'operation en question est identique a la variable _listSynthese, rien a faire 
            if (opToAdd.EstEnEchec == !aRéussi)
                return;

            // la liste est celle de la racine : verrou de la racine, comme pour ses lectures
            lock (this)
            {
                // initialisation de la liste pour stocker les operations en echec
                if (m_listSynthese == null)
                    m_listSynthese = new List<Operation>();

                if (aRéussi)
                    m_listSynthese.Remove(opToAdd);
                else
                    m_listSynthese.Add(opToAdd);
            }
        }

        /// <summary>
        /// Vérifie si il y a des opérations en échec this
        /// </summary>
        /// <param name="flags">filtre pour récupérer les opérations en échec</param>
        /// <returns></returns>
        public bool EnEchec(TypeOperation flags)
        {
            lock (this)
            {
                return (ListOperationsEnEchec(flags).Count > 0);
            }
        }

        /// <summary>
        /// Verifie si il y a des erreurs dans la remontée de diagnostique
        /// comme la méthode à une complexité O(1), elle peut servir de moyen pour 
        /// valider le besoin d'appeler EnEchecRec 
        /// (liste à plat des ops en echec)
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public bool EnEchecGeneral(TypeOperation flags)
        {
            // The failure summary lives only on the root, so calls on any other node are forwarded
            // there.
            if (GetRoot() != this)
                return GetRoot().EnEchecGeneral(flags);

            // Locks the root, which is the same lock that UpdateSynthese takes to change the root list.
            lock (this)
            {
                if (m_listSynthese == null)
                    return false;

                foreach (Operation op in m_listSynthese)
                {
                    if ((op != null) && ((op.TypeOperation & flags) != 0))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        public void AcquitterToutesLesOpérations(TypeOperation to, string description)
        {
            if (GetRoot() != this)
            {
                GetRoot().AcquitterToutesLesOpérations(to, description);
                return;
            }

            // verrou des modifications sur les diags
            lock (this)
            {
                if (m_listSynthese == null)
                    return;

                List<Operation> nextListSynthese = new List<Operation>();
                foreach (Operation op in m_listSynthese)
                {
                    if ((op != null) && ((op.TypeOperation & to) != 0))
                    {
                        // An acknowledgement is recorded as a new execution. Acknowledged
                        // operations are left out of the rebuilt summary list, and null entries
                        // are dropped from it.
                        Execution exe = new ExecutionAcquittement(description);
                        op.AddExecution(exe);
                    }
                    else if (op != null)
                    {
                        nextListSynthese.Add(op);
                    }
                }
                m_listSynthese = nextListSynthese;
            }
        }

        public void Acquitter(TypeOperation to, string description, bool rec)
        {
            lock (this)
            {
                foreach (Operation op in Operations)
                {
                    if ((op.TypeOperation & to) != 0)
                    {
                        Execution exe = new ExecutionAcquittement(description);
                        // Called before AddExecution for the same reason as in the AddExecution
                        // method: the comparison uses the state before the change.
                        GetRoot().UpdateSynthese(op, exe.AReussi());
                        op.AddExecution(exe);
                    }
                }
            }

            if (rec)
            {
                // On applique sur les enfants
                foreach (Diagnostic subchild in m_Children)
                {
                    subchild.Acquitter(to, description, rec);
                }
            }
        }

        public bool EnEchecRec(TypeOperation flags)
        {
            if (EnEchec(flags))
                return true;

            // Depth-first search that stops at the first failing node, checking this node before
            // its children.
            foreach (Diagnostic child in m_Children)
            {
                if (child.EnEchecRec(flags))
                    return true;
            }
            return false;
        }
        private ArrayList ListOperationsEnEchec(TypeOperation flags)
        {
            ArrayList list = new ArrayList();
            foreach (Operation buffOperationEnEchec in ListOperations(flags))
            {
                if (buffOperationEnEchec.EstEnEchec)
                    list.Add(buffOperationEnEchec);
            }

            return list;
        }

        public ArrayList ListOperations(TypeOperation flags)
        {
            lock (this)
            {
                ArrayList list = new ArrayList();
                foreach (Operation op in Operations)
                {
                    if ((op.TypeOperation & flags) != 0)
                    {
                        list.Add(op);
                    }
                }
                return list;
            }
        }
        public void AddChild(Diagnostic child)
        {
            lock (this)
            {
                if (!m_Children.Contains(child))
                {
                    m_Children.Add(child);
                    // The parent link is set without removing the child from any earlier parent.
                    // RemoveChild does not clear the link either.
                    child.m_Parent = this;
                }
            }
        }

        public Diagnostic FindChild(String nomChild)
        {
            lock (this)
            {
                foreach (Diagnostic child in m_Children)
                {
                    if (child.Nom == nomChild)
                        return child;
                }

                return null;
            }
        }

        public void RemoveChild(Diagnostic child)
        {
            lock (this)
            {
                if (m_Children.Contains(child))
                {
                    m_Children.Remove(child);
                }
            }
        }

        public Execution GetExecutionCauseEchec(TypeOperation flags)
        {
            lock (this)
            {
                Execution executionCauseEchec = null;
                foreach (Operation buffOp in ListOperationsEnEchec(flags))
                {
                    Execution buffExe = buffOp.LastExecution;
                    IList<Execution> histo = buffOp.History;
                    // When the previous run also failed, that earlier run is taken as the cause.
                    // Only one step back is checked.
                    if (histo.Count > 1)
                    {
                        if (!histo[histo.Count - 2].AReussi())
                            buffExe = histo[histo.Count - 2];
                    }
                    if (executionCauseEchec == null)
                        executionCauseEchec = buffExe;
                    else if (executionCauseEchec.Date > buffExe.Date)
                        executionCauseEchec = buffExe;
                }
                return executionCauseEchec;
            }
        }
    }
}
