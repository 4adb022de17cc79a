// Exemplo: faz a parte do integrador NFS-e e nada mais. Cria o plugin, lê o pedido
// (Beltaro...Envio) de um arquivo, chama a operação e mostra a resposta.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace exemplo
{
    public static class Program
    {
        /// <summary>
        /// Reads the operation from args[0]. Versao and URLs need no other argument. Every other
        /// operation needs a request file and a URL, with an optional .pfx path and password after
        /// them. The exit code is 0 on success, 1 on any exception and 2 when usage is printed.
        /// </summary>
        public static int Main(string[] args)
        {
            IPluginSolucao plugin = new plugins.plugin_notainteligente();
            // With no arguments the operation is empty, so it falls through to the argument count
            // check and prints usage.
            string operacao = args.Length > 0 ? args[0] : "";
            string resposta = "", homologacao = "";
            if (operacao == "Versao" || operacao == "URLs")
            {
                if (operacao == "Versao")
                    plugin.Versao(ref resposta);
                else
                    plugin.RetornaURLs(ref resposta, ref homologacao);
                // For URLs, the value returned in the second ref argument is printed on its own
                // line after the first.
                Console.WriteLine(resposta + (operacao == "URLs" ? Environment.NewLine + homologacao : ""));
                return 0;
            }
            if (args.Length < 3)
                return Uso();
            try
            {
                string arquivo = args[1], url = args[2];
                // The certificate is loaded only when both a path and a password are given; a path
                // with no password leaves it null.
                X509Certificate2 certificado = args.Length > 4 ? new X509Certificate2(args[3], args[4]) : null;
                // CreateDirectory does nothing when the lotes folder already exists in the working
                // directory.
                Directory.CreateDirectory("lotes");
                switch (operacao)
                {
                    case "EnviarLoteRps": plugin.BeltaroEnviarLoteRps(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, certificado, ref resposta); break;
                    // Reads the same request type as EnviarLoteRps; only the plugin call differs.
                    case "EnviarLoteRpsSincrono": plugin.BeltaroEnviarLoteRpsSincrono(Le<BeltaroEnviarLoteRpsEnvio>(arquivo), url, certificado, 3, 1000, ref resposta); break;
                    case "ConsultarLoteRps": plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>(arquivo), url, certificado, ref resposta); break;
                    case "ConsultarNfseRps": plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>(arquivo), url, certificado, ref resposta); break;
                    case "ConsultarNfse": plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>(arquivo), url, certificado, ref resposta); break;
                    case "CancelarNfse": plugin.BeltaroCancelarNfse(Le<BeltaroCancelarNfseEnvio>(arquivo), url, certificado, ref resposta); break;
                    // An unknown operation given with three or more arguments still ends in usage
                    // and returns 2, without reading the file.
                    default: return Uso();
                }
                Console.WriteLine(resposta);
                return 0;
            }
            catch (Exception ex)
            {
                // Failures from reading the file, loading the certificate or making the plugin
                // call are all caught here; only the message goes to stderr.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Deserializes the whole file as root type T, and the reader is closed even when
        /// deserialization throws.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = File.OpenText(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        private static int Uso()
        {
            Console.WriteLine("uso: mono exemplo.exe Versao|URLs|EnviarLoteRps|EnviarLoteRpsSincrono|ConsultarLoteRps|ConsultarNfseRps|ConsultarNfse|CancelarNfse [ARQUIVO_ENVIO URL [CERTIFICADO.pfx SENHA]]");
            return 2;
        }
    }
}
