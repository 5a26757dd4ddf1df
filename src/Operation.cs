using System;
using System.Collections.Generic;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Contient la/les résultat(s) d'un type d'opération
    /// Classe utilisée pour représenter les opérations présentes dans les objets Diagnostic
    /// </summary>
    public class Operation
    {
        protected string m_StrId;
        protected TypeOperation m_Type;
        private Diagnostic m_parent;

        public bool EstEnEchec
        {
            get 
            {
                // The lock is on the owning Diagnostic, which is the same monitor that its methods
                // use for changes to the history.
                lock (m_parent)
                {
                    return (m_History.Count > 0) ? !LastExecution.AReussi() : false;
                }
            }
        }

        public Execution LastExecution
        {
            get
            {
                lock (m_parent)
                {
                    if (m_History.Count == 0)
                        return null;
                    else
                        return m_History[m_History.Count - 1];
                }
            }
        }

        public string Id
        {
            get { return m_StrId; }
        }

        public TypeOperation TypeOperation
        {
            get { return m_Type; }
        }

        protected List<Execution> m_History = new List<Execution>();
        /// <summary>
        /// The history holds at most 10 executions, and the oldest are removed first.
        /// </summary>
        private const int s_maxExe = 10;

        public IList<Execution> History
        {
            get { return m_History.AsReadOnly(); }
        }

        #region constructeurs
        public Operation(Diagnostic parent, string strId, TypeOperation type)
        {
            m_parent = parent;
            m_StrId = strId;
            m_Type = type;
        }
        #endregion constructeurs

        // Méthode de debug uniquement
        public override string ToString()
        {
            string path = "";
            if (m_parent != null)
                path = m_parent.ToString() + " | ";
            return path + m_StrId;
        }

        internal void AddExecution(Execution executionToAdd)
        {
            // traitement spécial quand il a une tache qui s'execute regulierement
            // l'idée est d'eviter l'historique inutile
            if (executionToAdd == null)
            {
                // l'idée est de ne conserver qu'un historique unique pour
                // les taches qui tournent a interval regulier
                if (m_History.Count > 1)
                {
                    Execution execution1 = m_History[m_History.Count - 1];
                    Execution execution2 = m_History[m_History.Count - 2];
                    // l'idee est de ne pas mettre de condition sur le resultat de la tache
                    // mais uniquement de compactter les taches qui ont réussi.
                    if (execution1.SameAs(execution2))
                        if (execution1 is ExecutionString)
                            if (execution1.CodeErreur == null && execution1.AReussi())
                            {
                                execution1.Date = DateTime.Now;
                                return;
                            }
                }

                // trouvé pas mieux pour gérer l'encapsulation de résultat dans un string en cas null
                executionToAdd = new ExecutionString(null);
            }

            if (m_History.Count > 1)
            {
                // Traitement special permettant de ne pas surcharger l'historique
                Execution lastInHistory = m_History[m_History.Count - 1];
                Execution penultimateInHistory = m_History[m_History.Count - 2];

                // Si les deux dernières executions sont identiques, la dernière est remplacée par la nouvelle
                if (lastInHistory.SameAs(penultimateInHistory))
                {
                    m_History.RemoveAt(m_History.Count - 1);
                }
            }
            m_History.Add(executionToAdd);

            // ajust le nombre d'executions
            while (m_History.Count > s_maxExe)
                m_History.RemoveAt(0);
        }
    }
}
