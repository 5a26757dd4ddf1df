/*
 * Serializable record of one execution result: its date, remedy code, error message, result text
 * and success flag, all set once in the constructor.
 */
using System;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Description résumée de Execution.
    /// </summary>
    [Serializable]
    public class ExecutionDC
    {
        protected string _MessageErreur;
        protected String _Resultat;
        protected DateTime _Date;
        protected bool _AReussi;
        protected String _CodeRemede;

        #region Property
        public string MessageErreur
        { get { return _MessageErreur; } }
        public String Resultat
        { get { return _Resultat; } }
        public DateTime Date
        { get { return _Date; } }
        public String CodeRemede
        { get { return _CodeRemede; } }
        #endregion Property

        /// <summary>
        /// All values are set only here, and the shown members offer no setter.
        /// </summary>
        public ExecutionDC(DateTime date, string codeRemede, string messageErreur, String resultat, bool aReussi)
        {
            _CodeRemede = codeRemede;
            _MessageErreur = messageErreur;
            _Resultat = resultat;
            _Date = date;
            _AReussi = aReussi;
        }


        public override string ToString()
        {
            // "G" gives the current culture's short date followed by its long time, so the output
            // reads as date, time, then the result text.
            return string.Format("{0} : {1}", Date.ToString("G"), _Resultat);
        }
    }
}
