/*
 * Serializable record of an operation's id, type and failure flag, fixed at construction and read
 * through getters.
 */
using System;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Description résumée de Operation.
    /// </summary>
	[Serializable]
	public class OpDC 
	{
        protected string _Id;
        protected TypeOperation _Type;
        protected bool _EstEnEchec;
        #region Property
        public string Id
        { get { return _Id; } }
        public TypeOperation Type
        { get { return _Type; } }
        public bool EstEnEchec
        { get { return _EstEnEchec; } }
        #endregion Property

        public OpDC(string id, TypeOperation type, bool estEnEchec)
        {
            _Id = id;
            _Type = type;
            // The flag is a value captured at construction and does not follow later executions of
            // the operation.
            _EstEnEchec = estEnEchec;
        }
	}
}
