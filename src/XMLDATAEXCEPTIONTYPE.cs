namespace Milavik.Collecteur
{
	/// <summary>
	/// The first letter of each name serves as the error code, so a new member must not reuse an
	/// existing first letter.
	/// </summary>
	public enum XMLDATAEXCEPTIONTYPE {LOAD_ERROR, BALISE_NOTFOUND, ATTRIBUTE_NOTFOUND}; //la première lettre est le code erreur
}
