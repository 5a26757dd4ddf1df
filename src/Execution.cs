using System;
using Milavik.Collecteur.Properties;

namespace Milavik.Collecteur
{
    public abstract class Execution
    {
        protected string m_CodeErreur;
        public DateTime Date
        {
            get;
            set;
        }
        public String CodeErreur
        {
            get { return m_CodeErreur; }
        }

        public Execution()
        {
            // Dates are local time taken when the object is created. Operation can change them
            // later to refresh a periodic run.
            Date = DateTime.Now;
            m_CodeErreur = null;
        }

        public abstract string GetMessageErreur();
        public virtual Boolean AReussi()
        {
            // Success is defined as an empty or null error message; subclasses supply that
            // message.
            return String.IsNullOrEmpty(GetMessageErreur());
        }
        public virtual string GetResultatAsString()
        {
            return AReussi() ? Resources.IDS_Reussite : Resources.IDS_Echec;
        }

        public override string ToString()
        {
            if (AReussi())
                return String.Format(Resources.IDS_ExecutionReussie, Date.ToString("G"));
            else
                return String.Format(Resources.IDs_ExecutionEchouee,
                    Date.ToString("G"),
                    GetMessageErreur());
        }

        /// <summary>
        /// Compare deux résultats pour déterminer s'il sont identiques, utile côté IHMP
        /// </summary>
        /// <param _variableName="_resCompare">Résultat à comparer</param>
        /// <returns>True s'il sont retourné en erreur et que les messages d'erreurs sont identiques. Retourne false dans les autres cas</returns>
        public bool SameAs(Execution _exeToCompare)
        {
            // Two successes always match, since their messages are both empty or null. Two
            // failures match only when their messages are equal under a culture-sensitive
            // comparison. A null argument throws.
            return (AReussi() == _exeToCompare.AReussi())
                && (String.Compare(GetMessageErreur(), _exeToCompare.GetMessageErreur()) == 0);
        }
    }
}
