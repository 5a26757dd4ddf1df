using System;
using System.IO;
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
        /// <param name="_exeToCompare">Résultat à comparer</param>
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

	/// <summary>
	/// Result that carries a fixed error message given at construction; the success test and result
	/// text come from Execution.
	/// </summary>
	public class ExecutionString : Execution
	{
		protected string m_MessageErreur;

		public ExecutionString(string messageError)
		{
			m_MessageErreur = messageError;
		}

		/// <summary>
		/// Use this overload when the caller also needs an error code; the one-argument form leaves
		/// m_CodeErreur as Execution sets it.
		/// </summary>
		public ExecutionString(string messageError, string codeErreur)
		{
			m_MessageErreur=messageError;
			m_CodeErreur =codeErreur;
		}

		public override string GetMessageErreur()
		{
			return m_MessageErreur;
		}
	}

	/// <summary>
	/// Acknowledgement result: it always reports success, so the message slot carries its
	/// description rather than an error.
	/// </summary>
	public class ExecutionAcquittement : Execution
	{
		private string m_description;

		public ExecutionAcquittement(string description)
		{
			m_description = description;
		}

		/// <summary>
		/// un acquittement réussit toujours car il ne faut pas aborter les opérations s'il s'agit
		/// d'un acquittement.
		/// </summary>
		/// <returns></returns>
		public override bool AReussi()
		{
			return true;
		}
		/// <summary>
		/// le résultat d'un acquittement est toujours valide.
		/// </summary>
		/// <returns></returns>
		public override string GetResultatAsString()
		{
			return "Acquittement";
		}
		/// <summary>
		/// Retourne la description de l'acquittement
		/// </summary>
		/// <returns></returns>
		public override string GetMessageErreur()
		{
			return m_description;
		}
	}

	/// <summary>
	/// Result whose error message is built up by writing to StringWriter; GetMessageErreur returns
	/// everything written so far.
	/// </summary>
	public class ExecutionStringWriter : Execution
	{
		protected StringWriter m_swError;

		public StringWriter StringWriter
		{
			get { return m_swError; }
		}

		/// <summary>
		/// Settable here because the code may only be known after the message has been written.
		/// </summary>
		public string CodeErreur
		{
			get { return m_CodeErreur;}
			set { m_CodeErreur=value;}
		}

		public ExecutionStringWriter()
		{
			m_swError = new StringWriter();
		}

		public ExecutionStringWriter(string codeErreur)
		{
			m_swError = new StringWriter();
			m_CodeErreur = codeErreur;
		}

		public override string GetMessageErreur()
		{
			return m_swError.ToString();
		}
	}
}
