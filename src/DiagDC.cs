/*
 * Serializable read-only snapshot of a diagnostic node, holding its name, its remedy file and a
 * child list that is copied on entry and on each read.
 */
using System;
using System.Collections;

namespace Milavik.Collecteur
{
    /// <summary>
	/// Classe la représentation statique / pour la remontee d"info a l'ihmp
	/// </summary>
	[Serializable] 
	public class DiagDC 
	{
        protected string _Nom;
        protected ArrayList _Children;
        protected String _FileRemede;

		#region Property 
		public string Nom
		{
			get { return _Nom; }
		}
		
		public ArrayList Children
		{
            get { return new ArrayList(_Children); }
		}
        
        public string FileRemede
        { get { return _FileRemede; } }
		#endregion Property 

        public DiagDC(string nom, string fileRemede, ArrayList children)
        {
            _Nom = nom;
            _FileRemede = fileRemede;
            // A null children list makes the ArrayList copy throw ArgumentNullException.
            _Children = new ArrayList(children);
        }
	}
}
