/*
 * Reads the remoting TCP channel number from the TcpChannel attribute of the Remoting node in
 * Collecteur.xml, returning -1 when it cannot.
 */
using System;
using System.IO;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Description résumée de ParamDC.
    /// </summary>
    public class ParamDC
    {
        public static int LoadChannel(string path, StringWriter outputString)
        {
            String channel = XmlDataTools.ReadAttributeTextValue(path + "Collecteur.xml", "//Remoting", "TcpChannel", outputString);

            // A missing file, node or attribute, or an empty value, yields -1, and the reason is
            // already written to outputString when it is not null.
            if (String.IsNullOrEmpty(channel))
                return -1;

            try
            {
                return Convert.ToInt32(channel);
            }
            catch (Exception ex)
            {
                if (outputString != null)
                    outputString.Write(ex.Message);
                return -1;
            }
        }
    }
}
