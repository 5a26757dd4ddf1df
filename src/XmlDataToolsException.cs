using System;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Classe d'exception pour les problèmes de lecture de fichier
    /// </summary>
    public class XmlDataToolsException : Exception
    {
        #region Constructor
        public XmlDataToolsException(string fileName, string message, XMLDATAEXCEPTIONTYPE type)
            :base()
        {
            Init(fileName, message, type);
        }

        public XmlDataToolsException(string fileName, string attribut, string noeud, XMLDATAEXCEPTIONTYPE type)
            : base()
        {
            Init(fileName, attribut, type);

            // In the four-argument constructor only ATTRIBUTE_NOTFOUND gets a specific message;
            // for LOAD_ERROR or BALISE_NOTFOUND the attribute name is used as the message text and
            // the node name is ignored.
            switch (type)
            {
                case XMLDATAEXCEPTIONTYPE.ATTRIBUTE_NOTFOUND:
                    _FileName = fileName;
                    _Message = "L'attribut " + attribut + " du noeud " + noeud + " n'a pas été trouvé dans le fichier : " +
                        _FileName;
                    break;
            }
        }

        /// <summary>
        /// Initialisation commune des deux constructeurs
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="message"></param>
        /// <param name="type"></param>
        private void Init(string fileName, string message, XMLDATAEXCEPTIONTYPE type)
        {
            _FileName = fileName;
            // Any other type, such as ATTRIBUTE_NOTFOUND built through the three-argument
            // constructor, keeps the given message as it is.
            switch (type)
            {
                case XMLDATAEXCEPTIONTYPE.LOAD_ERROR:
                    _Message = "Erreur lors du chargement du fichier : " + _FileName + ".\n" + message;
                    break;
                case XMLDATAEXCEPTIONTYPE.BALISE_NOTFOUND:
                    _Message = "Le noeud :" + message + " n'a pas été trouvée dans le fichier : " + _FileName + ".\n"; 
                    break;
                default:
                    _Message = message;
                    break;
            }
        }
        #endregion Constructor


        #region Property

        /// <summary>
        /// le nom du fichier lu
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
        }

        /// <summary>
        /// Format l'exception en ligne txt
        /// </summary>
        public override string Message
        {
            // Overridden so the text built here replaces the base message; the base constructor is
            // called without one.
            get { return _Message; }
        }
        #endregion Property

        #region membre
        private string _FileName;
        private string _Message;
        #endregion membre

    }
}
