/*
 * String codes, each constant holding exactly its own identifier as value.
 */
namespace Milavik.Collecteur
{
	public class IdCodesRemedes
	{
		public const string s_ErreurExportXml     = "ErreurExportXml";
		public const string s_AssembliesErreur    = "AssembliesErreur";
		public const string s_SourceDeconnecte    = "SourceDeconnecte";
	}
}
