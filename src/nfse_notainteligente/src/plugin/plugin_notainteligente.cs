/*
 * Connects the host program to one municipal tax-note web service through the IPluginSolucao
 * contract. The sending entry points (lot submission, lot query and cancellation) convert the
 * host's nfsetipos request into nfse_notainteligente types and serialize it with XmlSerializer.
 * Submission and cancellation are signed when a certificate is given, and every outgoing request
 * is validated against nfse_notainteligente.xsd before Transmite posts it inside a SOAP envelope.
 * The raw reply is read by element name and rebuilt as response text in the nfse.xsd namespace,
 * returned through the ref resposta parameter, with parse failures turned into an E99 message. A
 * successful lot query also saves the rebuilt note as files in a relative lotes folder, and the
 * RPS and number-range queries answer only by reading those files, so they return a code 99
 * message until a lot query has stored the note.
 */
using System;
using System.Text;
using nfsetipos;
using nfsecomum;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Funcoes;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net;
using System.Net.Security;

namespace plugins
{
    /// <summary>
    /// Holds no instance fields: every call builds its own serializer, XmlDocument and HTTP
    /// request, so one instance can serve several operations. Sending does change process-wide
    /// ServicePointManager options, which also affect every other HTTP call made in the same
    /// process.
    /// </summary>
    public class plugin_notainteligente : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Value handed to the host by Versao; the longer VERSAO text below only labels log lines.
        /// </summary>
        private const string VERSAONOVA = "3";
        /// <summary>
        /// Written into the first log line of each entry point to identify the plugin build; it is
        /// never sent to the provider.
        /// </summary>
        private const string VERSAO = "v3 17/06/2022";
        /// <summary>
        /// Target namespace passed to ValidadorXml.ValidaXML together with the schema file name
        /// whenever outgoing XML is checked.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Header block declaring data version 2.02 in the same namespace as NAMESPACE; the same
        /// version text is written into LoteRps.versao by the lot conversions.
        /// </summary>
        private const string CABECALHO = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\">" +
                                           "<versaoDados>2.02</versaoDados>" +
                                         "</cabecalho>";


        /// <summary>
        /// Reports VERSAONOVA to the host through the ref parameter; whatever value the argument
        /// held on entry is overwritten.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }
        /// <summary>
        /// Returns production and training endpoints, both holding the literal CIDADE-UF segment.
        /// Only the training address contains "treino", the text Transmite tests to choose between
        /// its two branches.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://CIDADE-UF.notainteligente.com/api/action";
            homologacao = "https://treino-CIDADE-UF.notainteligente.com/api/action";
        }

        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature: it logs the certificate name and
        /// accepts the server only when SslPolicyErrors is exactly None, so a name mismatch, a
        /// missing certificate or an untrusted chain each lead to rejection.
        /// </summary>
        private static bool ValidaCertificado(object sender,
             System.Security.Cryptography.X509Certificates.X509Certificate certificate,
             System.Security.Cryptography.X509Certificates.X509Chain chain,
             System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        // EnviarLoteRps
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {

            // Submits a lot: convert, serialize, sign, validate, transmit under operation
            // RecepcionarLoteRps, then rebuild the reply as EnviarLoteRpsResposta text. Exceptions
            // from serialization, signing, validation or the HTTP call are not caught here and
            // reach the caller; only the reply parsing in converteEnviarLoteRpsRespostaOrig is
            // guarded.
            Log.WriteLine("plugin_notainteligente BeltaroEnviarLoteRps " + VERSAO);

            // The conversion may replace the lot header's CPF/CNPJ with the configurator key, so
            // the XML sent can differ from the request in that field.
            nfse_notainteligente.EnviarLoteRpsEnvio nfseLote = ConverteEnviarLoteRpsEnvio(envio);
            Log.WriteLine("Convertendo Para XML");
            // The 512000-byte capacity is only a starting size; MemoryStream grows when the
            // serialized lot is larger.
            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_notainteligente.EnviarLoteRpsEnvio));

            // The serializer writes the whole object graph into the stream, leaving its position
            // at the end, which is why the stream is rewound next.
            serializer.Serialize(stream, nfseLote);

            // Lê o XML gerado e o disponibiliza na propriedade XmlEnvioProcessado
            stream.Seek(0, SeekOrigin.Begin);
            // The array is sized from the stream length; the (int) cast limits this path to
            // streams below 2 GB.
            byte[] aux = new byte[stream.Length];
            // A single Read call suffices because MemoryStream.Read returns every remaining byte
            // that was requested.
            stream.Read(aux, 0, (int)stream.Length);
            string xmlenvio = System.Text.Encoding.UTF8.GetString(aux);
            // The full unsigned XML, with all RPS and tomador data, is written to the log.
            Log.WriteLine("ENVIO convertido\r\n" + xmlenvio);

            // Assina o Documento XML com o conteúdo convertido
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            // The text is loaded into an XmlDocument because AssinadorXml modifies a document
            // passed by ref and the validator also takes a document.
            xmlDoc.LoadXml(xmlenvio);

            // Without a certificate the lot is sent unsigned, and the HTTPS client-certificate
            // steps below are skipped as well.
            if (certificado != null)
            {
                Log.WriteLine("certificado versao:" + certificado.Version);
                Log.WriteLine("certificado expira:" + certificado.GetExpirationDateString());
                // Assina o item a ser processado
                AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref xmlDoc);
                // Assina o lote
                AssinadorXml.AssinaXML(certificado, "LoteRps", "Id", null, ref xmlDoc);
            }
            // OuterXml is read after both signing calls so the transmitted text includes whatever
            // AssinaXML added to the document; the item-level call runs before the lot-level call.
            xmlenvio = xmlDoc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xmlenvio);

            // Validation runs on the signed document, just before anything is transmitted.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_notainteligente.xsd", xmlDoc);


            //Instancia o serviço do provedor:
            proxy_notainteligente.NfseWSService ws = new proxy_notainteligente.NfseWSService();
            //Aponta pra URL passe esperada pelo provedor
            ws.Url = url;

            // Expect100Continue false makes POST requests send their body at once instead of
            // waiting for a 100-Continue reply; this is a process-wide ServicePointManager
            // setting.
            System.Net.ServicePointManager.Expect100Continue = false;
            // Allows SSL3 through TLS 1.2 process-wide, but Transmite then sets SecurityProtocol
            // to Tls12 alone, and that is the value in force when its request connects.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Ssl3 | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

            // The proxy object ws receives the URL and client certificate, while the request
            // itself goes out through Transmite, which attaches the certificate to its own
            // HttpWebRequest.
            if (url.StartsWith("https") && certificado != null)
            {
                ws.ClientCertificates.Add(certificado);
            }



            //Envia o Soap - para que o provedor receba o XML escolhido
            string operacao = "RecepcionarLoteRps";
            // Transmite returns the raw response body; an HTTP error status surfaces as a
            // WebException from GetResponse and propagates out of this method.
            string resposta2 = Transmite(url, certificado, operacao, xmlenvio);
            Log.WriteLine("RESPOSTA\r\n" + resposta2);


            // Parse failures inside converteEnviarLoteRpsRespostaOrig become a fixed E99 message
            // in resposta instead of an exception.
            resposta = converteEnviarLoteRpsRespostaOrig(resposta2, envio);
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);

        }
        // EnviarLoteRpsSincrono
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            // Synchronous submission is not offered for this provider: resposta receives whatever
            // Rotinas.OperacaoNaoImplementada returns, and tentativas, intervalo, url and
            // certificado are ignored.
            Log.WriteLine("plugin_notainteligente BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }
        // ConsultarLoteRps
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Queries a lot by protocol. The request carries only the prestador identity and the
            // protocol, is validated but never signed, and goes out under operation
            // ConsultarLoteRps. On success the reply converter also writes the note into the lotes
            // folder, which the RPS and range queries later read back.
            Log.WriteLine("plugin_notainteligente BeltaroConsultarLoteRps " + VERSAO);


            nfse_notainteligente.ConsultarLoteRpsEnvio nfseLote = ConverteConsultarLoteRpsEnvio(envio);
            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_notainteligente.ConsultarLoteRpsEnvio));


            serializer.Serialize(stream, nfseLote);

            // Lê o XML gerado e o disponibiliza na propriedade XmlEnvioProcessado
            stream.Seek(0, SeekOrigin.Begin);
            byte[] aux = new byte[stream.Length];
            stream.Read(aux, 0, (int)stream.Length);
            string xmlenvio = System.Text.Encoding.UTF8.GetString(aux);
            Log.WriteLine("ENVIO convertido\r\n" + xmlenvio);


            //Carrega o XML para validar o Esquema
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            // No signing step in this path: the consultation is sent exactly as serialized, after
            // schema validation.
            xmlDoc.LoadXml(xmlenvio);

            //Valida o esquema
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_notainteligente.xsd", xmlDoc);


            //Instancia o serviço do provedor:
            proxy_notainteligente.NfseWSService ws = new proxy_notainteligente.NfseWSService();

            //Aponta pra URL passe esperada pelo provedor
            ws.Url = url;

            // The HTTPS test is case-sensitive here, while Transmite repeats it on the lowercased
            // URL for its own request.
            if (url.StartsWith("https") && certificado != null)
            {
                ws.ClientCertificates.Add(certificado);
            }



            //Envia o Soap - para que o provedor receba o XML escolhido
            string operacao = "ConsultarLoteRps";
            // Operation name ConsultarLoteRps becomes both the SOAP body element and the
            // SOAPAction header inside Transmite.
            string resposta2 = Transmite(url, certificado, operacao, xmlenvio);
            Log.WriteLine("RESPOSTA\r\n" + resposta2);


            // Messages with code E92 or E180 map to Situacao 2, other messages to 3, and a reply
            // without MensagemRetorno maps to Situacao 4 with a CompNfse built from it.
            resposta = ConverteConsultarLoteRpsRespostaOrig(resposta2, envio);
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);


        }
        // ConsultarNfseRps
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Answers from the local lotes folder only: no request is sent and url and certificado
            // are unused. The file read is the second one MontaCompNfse writes during a lot query,
            // named CNPJ.Numero.Serie.xml.
            Log.WriteLine("plugin_notainteligente BeltaroConsultarNfseRps " + VERSAO);

            string xml = "";
            // Example: CNPJ 12345678000100, RPS number 15 and series A give the key
            // 12345678000100.15.A, read from lotes/12345678000100.15.A.xml.
            string protocolo = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item +
                               "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero +
                               "." + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            bool achou = false;
            // When the file is missing or unreadable, xml holds a ListaMensagemRetorno with code
            // 99 instead, and it is wrapped the same way below; achou is not consulted in this
            // method.
            xml = BuscaNotaPorProtocolo(protocolo, out achou);

            // The stored file holds only the CompNfse element with no XML declaration of its own,
            // so its OuterXml can be nested directly inside this response root.
            resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                       "<ConsultarNfseRpsResposta " +
                       "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                       "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                       "xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                       xml +
                       "</ConsultarNfseRpsResposta>";
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);

        }

        // ConsultarNfse
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Also reads a stored file instead of calling the provider. Only the final number of
            // the range is used, so the answer holds at most the one note whose stored key is
            // CNPJ.NumeroNfseFinal, the first file MontaCompNfse writes.
            Log.WriteLine("plugin_notainteligente BeltaroConsultarNfse " + VERSAO);


            string xml = "";
            // The final number is used as given, without FormataNumeroNota, so it must match the
            // raw provider number that named the file.
            string chave = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item +
                               "." + envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;

            bool achou;
            xml = BuscaNotaPorProtocolo(chave, out achou);

            // A found CompNfse is wrapped in ListaNfse; the not-found message list is placed
            // directly under the response root.
            if (achou)
            {
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                           "<ConsultarNfseFaixaResposta " +
                           "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                           "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                           "xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                           "<ListaNfse>" + xml + "</ListaNfse>" +
                           "</ConsultarNfseFaixaResposta>";
            }
            else
            {
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                  "<ConsultarNfseFaixaResposta " +
                  "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                  "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                  "xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                  xml +
                  "</ConsultarNfseFaixaResposta>";
            }
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }
        // CancelarNfse
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Cancels a note: conversion, signing of InfPedidoCancelamento only, schema validation
            // and transmission under CancelarNfse; the reply becomes either a RetCancelamento or a
            // message list.
            Log.WriteLine("plugin_notainteligente BeltaroCancelarNfse " + VERSAO);

            nfse_notainteligente.CancelarNfseEnvio nfseDados = ConverteCancelarNfseEnvio(envio);
            Log.WriteLine("CancelarNfse msg :" + nfseDados.ToString());


            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_notainteligente.CancelarNfseEnvio));


            serializer.Serialize(stream, nfseDados);

            // Lê o XML gerado e o disponibiliza na propriedade XmlEnvioProcessado
            stream.Seek(0, SeekOrigin.Begin);
            byte[] aux = new byte[stream.Length];
            stream.Read(aux, 0, (int)stream.Length);
            string xmlenvio = System.Text.Encoding.UTF8.GetString(aux);
            Log.WriteLine("ENVIO convertido\r\n" + xmlenvio);


            // Assina o Documento XML com o conteúdo convertido
            System.Xml.XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlenvio);
            // Unlike the lot path, xmlenvio is refreshed from the document only inside this block,
            // so without a certificate the serialized text is sent unchanged.
            if (certificado != null)
            {
                // Assina o pedido de cancelamento
                AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref xmlDoc);
                xmlenvio = xmlDoc.OuterXml;
            }
            Log.WriteLine("ENVIO assinado\r\n" + xmlenvio);

            // Validation runs after signing, on the same document that was signed.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_notainteligente.xsd", xmlDoc);

            //Instancia o serviço do provedor:
            proxy_notainteligente.NfseWSService ws = new proxy_notainteligente.NfseWSService();

            //Aponta pra URL passe esperada pelo provedor
            ws.Url = url;

            if (url.StartsWith("https") && certificado != null)
            {
                ws.ClientCertificates.Add(certificado);
            }



            //Envia o Soap - para que o provedor receba o XML escolhido
            string operacao = "CancelarNfse";
            // The envelope built by Transmite carries the signed pedido as CDATA text, not as
            // child elements.
            string resposta2 = Transmite(url, certificado, operacao, xmlenvio);


            Log.WriteLine("RESPOSTA\r\n" + resposta2);


            // A reply containing any Numero element is read as a confirmed cancellation; otherwise
            // its MensagemRetorno entries are copied into the response.
            resposta = ConverteCancelarNfseRespostaOrig(resposta2, envio);
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }
        /// <summary>
        /// Returns the host's not-implemented message; the lot, url and certificate arguments are
        /// not read.
        /// </summary>
        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            return Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
        }




        /**
         * 
         * 
         * 
         * Conversoes
         * 
         * 
         * */

        // EnviarLoteRps
        public nfse_notainteligente.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            // Copies a lot from the host model into the provider model field by field, creating
            // new provider objects and assigning strings and numbers directly. The lot header's
            // CPF/CNPJ comes from the configurator key when one is found, and every optional
            // amount is flagged as present.
            nfse_notainteligente.EnviarLoteRpsEnvio dest = new nfse_notainteligente.EnviarLoteRpsEnvio();


            dest.LoteRps = new nfse_notainteligente.tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.02";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
            // Anything other than Cnpj in the host's choice enum becomes Cpf in the provider's
            // enum.
            dest.LoteRps.CpfCnpj.ItemElementName = (orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
            // BuscaChaveConfigurador's result takes precedence over the lot's own CPF/CNPJ; an
            // empty or whitespace-only result falls back to the value in the request.
            dest.LoteRps.CpfCnpj.Item = FunGenericas.BuscaChaveConfigurador(orig);

            if (dest.LoteRps.CpfCnpj.Item.Trim().Equals(""))
            {
                Log.WriteLine("Chave do configurador não encontrada");
                dest.LoteRps.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            }
            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            // QuantidadeRps sets both the array size and the loop bound, so the source ListaRps
            // must hold at least that many entries.
            dest.LoteRps.ListaRps = new nfse_notainteligente.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];

            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {

                dest.LoteRps.ListaRps[i] = new nfse_notainteligente.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_notainteligente.tcInfDeclaracaoPrestacaoServico();
                nfse_notainteligente.tcInfDeclaracaoPrestacaoServico infDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfDeclaracaoPrestacaoServico infOrig = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                infDest.Rps = new nfse_notainteligente.tcInfRps();
                nfse_notainteligente.tcInfRps regDest = infDest.Rps;
                nfsetipos.tcInfRps regOrig = infOrig.Rps;
                infDest.Competencia = infOrig.Competencia;
                infDest.Servico = new nfse_notainteligente.tcDadosServico();
                nfse_notainteligente.tcDadosServico serDest = infDest.Servico;
                nfsetipos.tcDadosServico serOrig = infOrig.Servico;

                // The declaration Id is taken from the source RPS Id, so the element later signed
                // as InfDeclaracaoPrestacaoServico carries that Id attribute.
                infDest.Id = regOrig.Id;

                regDest.IdentificacaoRps = new nfse_notainteligente.tcIdentificacaoRps();
                regDest.IdentificacaoRps.Numero = regOrig.IdentificacaoRps.Numero;
                regDest.IdentificacaoRps.Serie = regOrig.IdentificacaoRps.Serie;
                regDest.IdentificacaoRps.Tipo = regOrig.IdentificacaoRps.Tipo;

                regDest.DataEmissao = regOrig.DataEmissao;
                regDest.Status = regOrig.Status;
                regDest.RpsSubstituido = null; //dados do prestador origem não tem essa informação

                infDest.RegimeEspecialTributacaoSpecified = infOrig.RegimeEspecialTributacaoSpecified;
                infDest.RegimeEspecialTributacao = infOrig.RegimeEspecialTributacao;
                infDest.OptanteSimplesNacional = infOrig.OptanteSimplesNacional;
                infDest.IncentivoFiscal = infOrig.IncentivoFiscal;

                serDest.Valores = new nfse_notainteligente.tcValoresDeclaracaoServico();
                nfse_notainteligente.tcValoresDeclaracaoServico valDest = serDest.Valores;

                nfsetipos.tcValoresDeclaracaoServico valOrig = serOrig.Valores;
                valDest.ValorServicos = valOrig.ValorServicos;
                valDest.ValorDeducoes = valOrig.ValorDeducoes;
                // Every optional amount in this method is marked Specified regardless of the
                // source flag, so each one is serialized with whatever the source holds, zero when
                // unset; the synchronous conversion copies the source flags instead.
                valDest.ValorDeducoesSpecified = true;
                valDest.ValorPis = valOrig.ValorPis;
                valDest.ValorPisSpecified = true;
                valDest.ValorCofins = valOrig.ValorCofins;
                valDest.ValorCofinsSpecified = true;
                valDest.ValorInss = valOrig.ValorInss;
                valDest.ValorInssSpecified = true;
                valDest.ValorIr = valOrig.ValorIr;
                valDest.ValorIrSpecified = true;
                valDest.ValorCsll = valOrig.ValorCsll;
                valDest.ValorCsllSpecified = true;
                valDest.OutrasRetencoes = valOrig.OutrasRetencoes;
                valDest.OutrasRetencoesSpecified = true;
                valDest.ValorIss = valOrig.ValorIss;
                valDest.ValorIssSpecified = true;
                valDest.Aliquota = valOrig.Aliquota;
                valDest.AliquotaSpecified = true;
                valDest.DescontoIncondicionado = valOrig.DescontoIncondicionado;
                valDest.DescontoIncondicionadoSpecified = true;
                valDest.DescontoCondicionado = valOrig.DescontoCondicionado;
                valDest.DescontoCondicionadoSpecified = true;
                serDest.IssRetido = serOrig.IssRetido;
                // Only IssRetido equal to 1 sets a retention responsible, and then always code 1;
                // any other value leaves ResponsavelRetencao unspecified and out of the XML.
                if (serDest.IssRetido == 1)
                {
                    serDest.ResponsavelRetencao = 1;
                    serDest.ResponsavelRetencaoSpecified = true;
                }
                serDest.ItemListaServico = serOrig.ItemListaServico;
                serDest.CodigoCnaeSpecified = serOrig.CodigoCnaeSpecified;
                serDest.CodigoCnae = serOrig.CodigoCnae;
                serDest.CodigoTributacaoMunicipio = serOrig.CodigoTributacaoMunicipio;
                serDest.Discriminacao = serOrig.Discriminacao;
                serDest.CodigoMunicipio = serOrig.CodigoMunicipio;
                // A null service country code falls back to 1058.
                if (serOrig.CodigoPais != null)
                    serDest.CodigoPais = serOrig.CodigoPais;
                else
                    serDest.CodigoPais = "1058";
                serDest.ExigibilidadeISS = serOrig.ExigibilidadeISS;
                // MunicipioIncidencia is sent only when ExigibilidadeISS is 1, 6 or 7 and then
                // repeats the service's CodigoMunicipio; ExigibilidadeISS 3, for example, leaves
                // it out.
                serDest.MunicipioIncidenciaSpecified = false;
                if (serOrig.ExigibilidadeISS == 1 || serOrig.ExigibilidadeISS == 6 || serOrig.ExigibilidadeISS == 7)
                {
                    serDest.MunicipioIncidenciaSpecified = true;
                    serDest.MunicipioIncidencia = serOrig.CodigoMunicipio;
                }
                serDest.NumeroProcesso = serOrig.NumeroProcesso;

                infDest.Prestador = new nfse_notainteligente.tcIdentificacaoPrestador();
                infDest.Prestador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
                // The per-RPS prestador is copied from the RPS itself, not from the configurator
                // key used for the lot header.
                infDest.Prestador.CpfCnpj.ItemElementName = (infOrig.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
                infDest.Prestador.CpfCnpj.Item = infOrig.Prestador.CpfCnpj.Item;
                infDest.Prestador.InscricaoMunicipal = infOrig.Prestador.InscricaoMunicipal;

                // TomadorServico is always created, so an RPS without a tomador still serializes
                // an empty tomador element.
                infDest.TomadorServico = new nfse_notainteligente.tcDadosTomador();

                if (infOrig.Tomador != null)
                {
                    nfse_notainteligente.tcDadosTomador tomDest = infDest.TomadorServico;
                    nfsetipos.tcDadosTomador tomOrig = infOrig.Tomador;
                    // Each tomador sub-object and field is copied only when non-null, leaving the
                    // provider object's default for absent data.
                    if (tomOrig.IdentificacaoTomador != null)
                    {
                        tomDest.IdentificacaoTomador = new nfse_notainteligente.tcIdentificacaoTomador();
                        if (tomOrig.IdentificacaoTomador.CpfCnpj != null)
                        {
                            tomDest.IdentificacaoTomador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
                            tomDest.IdentificacaoTomador.CpfCnpj.ItemElementName = (tomOrig.IdentificacaoTomador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
                            tomDest.IdentificacaoTomador.CpfCnpj.Item = tomOrig.IdentificacaoTomador.CpfCnpj.Item;
                        }
                        if (tomOrig.IdentificacaoTomador.InscricaoMunicipal != null)
                            tomDest.IdentificacaoTomador.InscricaoMunicipal = tomOrig.IdentificacaoTomador.InscricaoMunicipal;
                    }
                    if (tomOrig.RazaoSocial != null)
                        tomDest.RazaoSocial = tomOrig.RazaoSocial;
                    if (tomOrig.Endereco != null)
                    {
                        tomDest.Endereco = new nfse_notainteligente.tcEndereco();
                        if (tomOrig.Endereco.Endereco != null)
                            tomDest.Endereco.Endereco = tomOrig.Endereco.Endereco;
                        if (tomOrig.Endereco.Numero != null)
                            tomDest.Endereco.Numero = tomOrig.Endereco.Numero;
                        if (tomOrig.Endereco.Complemento != null)
                            tomDest.Endereco.Complemento = tomOrig.Endereco.Complemento;
                        if (tomOrig.Endereco.Bairro != null)
                            tomDest.Endereco.Bairro = tomOrig.Endereco.Bairro;
                        // The tomador's municipality code is copied only when positive, and then
                        // its Specified flag follows the source.
                        if (tomOrig.Endereco.CodigoMunicipio > 0)
                        {
                            tomDest.Endereco.CodigoMunicipioSpecified = tomOrig.Endereco.CodigoMunicipioSpecified;
                            tomDest.Endereco.CodigoMunicipio = tomOrig.Endereco.CodigoMunicipio;
                        }
                        if (tomOrig.Endereco.Uf != null)
                            tomDest.Endereco.Uf = tomOrig.Endereco.Uf;
                        if (tomOrig.Endereco.Cep != null)
                        {
                            tomDest.Endereco.Cep = tomOrig.Endereco.Cep;
                        }
                    }
                    if (tomOrig.Contato != null)
                    {
                        tomDest.Contato = new nfse_notainteligente.tcContato();
                        if (tomOrig.Contato.Telefone != null)
                            tomDest.Contato.Telefone = tomOrig.Contato.Telefone;
                        if (tomOrig.Contato.Email != null)
                            tomDest.Contato.Email = tomOrig.Contato.Email;
                    }
                }
                // No intermediary is ever sent for any RPS.
                infDest.Intermediario = null;

            }
            return dest;
        }
        public nfse_notainteligente.EnviarLoteRpsSincronoEnvio ConverteEnviarLoteRpsSincronoEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            // Builds the synchronous request with the same mapping as ConverteEnviarLoteRpsEnvio,
            // with these differences: the lot CPF/CNPJ comes straight from the request, amount
            // flags follow the source, tomador fields are copied without per-field null checks,
            // and for ExigibilidadeISS 4 the service country code comes from ComplementoServicos
            // at the same index.
            nfse_notainteligente.EnviarLoteRpsSincronoEnvio dest = new nfse_notainteligente.EnviarLoteRpsSincronoEnvio();

            dest.LoteRps = new nfse_notainteligente.tcLoteRps();
            dest.LoteRps.Id = orig.EnviarLoteRpsEnvio.LoteRps.Id;
            dest.LoteRps.versao = "2.02";
            dest.LoteRps.NumeroLote = orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote;
            dest.LoteRps.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
            dest.LoteRps.CpfCnpj.ItemElementName = (orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
            dest.LoteRps.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            dest.LoteRps.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;
            dest.LoteRps.QuantidadeRps = orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps;
            dest.LoteRps.ListaRps = new nfse_notainteligente.tcDeclaracaoPrestacaoServico[dest.LoteRps.QuantidadeRps];

            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {

                dest.LoteRps.ListaRps[i] = new nfse_notainteligente.tcDeclaracaoPrestacaoServico();
                dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico = new nfse_notainteligente.tcInfDeclaracaoPrestacaoServico();
                nfse_notainteligente.tcInfDeclaracaoPrestacaoServico infDest = dest.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfDeclaracaoPrestacaoServico infOrig = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                infDest.Rps = new nfse_notainteligente.tcInfRps();
                nfse_notainteligente.tcInfRps regDest = infDest.Rps;
                nfsetipos.tcInfRps regOrig = infOrig.Rps;
                infDest.Competencia = infOrig.Competencia;
                infDest.Servico = new nfse_notainteligente.tcDadosServico();
                nfse_notainteligente.tcDadosServico serDest = infDest.Servico;
                nfsetipos.tcDadosServico serOrig = infOrig.Servico;

                infDest.Id = regOrig.Id;

                regDest.IdentificacaoRps = new nfse_notainteligente.tcIdentificacaoRps();
                regDest.IdentificacaoRps.Numero = regOrig.IdentificacaoRps.Numero;
                regDest.IdentificacaoRps.Serie = regOrig.IdentificacaoRps.Serie;
                regDest.IdentificacaoRps.Tipo = regOrig.IdentificacaoRps.Tipo;

                regDest.DataEmissao = regOrig.DataEmissao;
                regDest.Status = regOrig.Status;
                regDest.RpsSubstituido = null; //dados do prestador origem não tem essa informação

                infDest.RegimeEspecialTributacaoSpecified = infOrig.RegimeEspecialTributacaoSpecified;
                infDest.RegimeEspecialTributacao = infOrig.RegimeEspecialTributacao;
                infDest.OptanteSimplesNacional = infOrig.OptanteSimplesNacional;
                infDest.IncentivoFiscal = infOrig.IncentivoFiscal;

                serDest.Valores = new nfse_notainteligente.tcValoresDeclaracaoServico();
                nfse_notainteligente.tcValoresDeclaracaoServico valDest = serDest.Valores;

                nfsetipos.tcValoresDeclaracaoServico valOrig = serOrig.Valores;
                valDest.ValorServicos = valOrig.ValorServicos;
                valDest.ValorDeducoes = valOrig.ValorDeducoes;
                // Specified flags are copied from the source here, so an amount the source marks
                // absent stays out of the XML.
                valDest.ValorDeducoesSpecified = valOrig.ValorDeducoesSpecified;
                valDest.ValorPis = valOrig.ValorPis;
                valDest.ValorPisSpecified = valOrig.ValorPisSpecified;
                valDest.ValorCofins = valOrig.ValorCofins;
                valDest.ValorCofinsSpecified = valOrig.ValorCofinsSpecified;
                valDest.ValorInss = valOrig.ValorInss;
                valDest.ValorInssSpecified = valOrig.ValorInssSpecified;
                valDest.ValorIr = valOrig.ValorIr;
                valDest.ValorIrSpecified = valOrig.ValorIrSpecified;
                valDest.ValorCsll = valOrig.ValorCsll;
                valDest.ValorCsllSpecified = valOrig.ValorCsllSpecified;
                valDest.OutrasRetencoes = valOrig.OutrasRetencoes;
                valDest.OutrasRetencoesSpecified = valOrig.OutrasRetencoesSpecified;
                valDest.ValorIss = valOrig.ValorIss;
                valDest.ValorIssSpecified = valOrig.ValorIssSpecified;
                valDest.Aliquota = valOrig.Aliquota;
                valDest.AliquotaSpecified = valOrig.AliquotaSpecified;
                valDest.DescontoIncondicionado = valOrig.DescontoIncondicionado;
                valDest.DescontoIncondicionadoSpecified = valOrig.DescontoIncondicionadoSpecified;
                valDest.DescontoCondicionado = valOrig.DescontoCondicionado;
                valDest.DescontoCondicionadoSpecified = valOrig.DescontoCondicionadoSpecified;
                serDest.IssRetido = serOrig.IssRetido;
                if (serDest.IssRetido == 1)
                {
                    serDest.ResponsavelRetencao = 1;
                    serDest.ResponsavelRetencaoSpecified = true;
                }
                serDest.ItemListaServico = serOrig.ItemListaServico;
                serDest.CodigoCnaeSpecified = serOrig.CodigoCnaeSpecified;
                serDest.CodigoCnae = serOrig.CodigoCnae;
                serDest.CodigoTributacaoMunicipio = serOrig.CodigoTributacaoMunicipio;
                serDest.Discriminacao = serOrig.Discriminacao;
                serDest.CodigoMunicipio = serOrig.CodigoMunicipio;
                if (serOrig.CodigoPais != null)
                    serDest.CodigoPais = serOrig.CodigoPais;
                else
                    serDest.CodigoPais = "1058";
                serDest.ExigibilidadeISS = serOrig.ExigibilidadeISS;
                serDest.MunicipioIncidenciaSpecified = false;
                if (serOrig.ExigibilidadeISS == 1 || serOrig.ExigibilidadeISS == 6 || serOrig.ExigibilidadeISS == 7)
                {
                    serDest.MunicipioIncidenciaSpecified = true;
                    serDest.MunicipioIncidencia = serOrig.CodigoMunicipio;
                }
                serDest.NumeroProcesso = serOrig.NumeroProcesso;

                infDest.Prestador = new nfse_notainteligente.tcIdentificacaoPrestador();
                infDest.Prestador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
                infDest.Prestador.CpfCnpj.ItemElementName = (infOrig.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
                infDest.Prestador.CpfCnpj.Item = infOrig.Prestador.CpfCnpj.Item;
                infDest.Prestador.InscricaoMunicipal = infOrig.Prestador.InscricaoMunicipal;

                infDest.TomadorServico = new nfse_notainteligente.tcDadosTomador();
                nfse_notainteligente.tcDadosTomador tomDest = infDest.TomadorServico;
                // infOrig.Tomador must be non-null in this method, because its members are read
                // without a check.
                nfsetipos.tcDadosTomador tomOrig = infOrig.Tomador;
                if (tomOrig.IdentificacaoTomador != null)
                {
                    tomDest.IdentificacaoTomador = new nfse_notainteligente.tcIdentificacaoTomador();
                    if (tomOrig.IdentificacaoTomador.CpfCnpj != null)
                    {
                        tomDest.IdentificacaoTomador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
                        tomDest.IdentificacaoTomador.CpfCnpj.ItemElementName = (tomOrig.IdentificacaoTomador.CpfCnpj.ItemElementName == ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
                        tomDest.IdentificacaoTomador.CpfCnpj.Item = tomOrig.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    tomDest.IdentificacaoTomador.InscricaoMunicipal = tomOrig.IdentificacaoTomador.InscricaoMunicipal;
                }
                tomDest.RazaoSocial = tomOrig.RazaoSocial;

                // ComplementoServicos is indexed in step with ListaRps, so when ExigibilidadeISS
                // is 4 it must have an entry at the same position as the RPS.
                if (serOrig.ExigibilidadeISS == 4)
                {
                    if (orig.ComplementoServicos[i].Servico.CodigoPais != null)
                        serDest.CodigoPais = orig.ComplementoServicos[i].Servico.CodigoPais;
                }
                if (tomOrig.Endereco != null)
                {
                    tomDest.Endereco = new nfse_notainteligente.tcEndereco();
                    tomDest.Endereco.Endereco = tomOrig.Endereco.Endereco;
                    tomDest.Endereco.Numero = tomOrig.Endereco.Numero;
                    tomDest.Endereco.Complemento = tomOrig.Endereco.Complemento;
                    tomDest.Endereco.Bairro = tomOrig.Endereco.Bairro;
                    tomDest.Endereco.CodigoMunicipioSpecified = tomOrig.Endereco.CodigoMunicipioSpecified;
                    tomDest.Endereco.CodigoMunicipio = tomOrig.Endereco.CodigoMunicipio;
                    tomDest.Endereco.Uf = tomOrig.Endereco.Uf;
                    // The tomador's country code is sent only when the service country differs
                    // from 1058; for example a service code of "1058 " trims to 1058 and omits it,
                    // while any other code copies the tomador's own.
                    if (serDest.CodigoPais.Trim() != "1058" && serDest.CodigoPais != null)
                        tomDest.Endereco.CodigoPais = tomOrig.Endereco.CodigoPais.ToString();
                    tomDest.Endereco.Cep = tomOrig.Endereco.Cep;
                }
                if (tomOrig.Contato != null)
                {
                    tomDest.Contato = new nfse_notainteligente.tcContato();
                    tomDest.Contato.Telefone = tomOrig.Contato.Telefone;
                    tomDest.Contato.Email = tomOrig.Contato.Email;
                }

                infDest.Intermediario = null;

            }
            return dest;
        }
        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_notainteligente.EnviarLoteRpsResposta orig)
        {
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();

            return dest;
        }
        // ConsultarLoteRps
        public nfse_notainteligente.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            // The consultation carries only the prestador identity and the protocol received when
            // the lot was submitted.
            nfse_notainteligente.ConsultarLoteRpsEnvio dest = new nfse_notainteligente.ConsultarLoteRpsEnvio();

            dest.Prestador = new nfse_notainteligente.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();

            dest.Prestador.CpfCnpj.ItemElementName = (orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;

            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }
        /// <summary>
        /// Converts a deserialized provider reply into the host type. With Situacao 3 the message
        /// list is first read from the raw XML in psXml; the type checks on orig.Item that follow
        /// can replace dest.Item again, so the last matching branch decides the result.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_notainteligente.ConsultarLoteRpsResposta orig, string psXml)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();

            dest.Situacao = orig.Situacao;
            if (dest.Situacao == 3)
            {
                dest.Item = new nfsetipos.ListaMensagemRetornoLote();
                ConverteListaMensagemRetornoLoteXml(psXml, (nfsetipos.ListaMensagemRetornoLote)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_notainteligente.ListaMensagemRetorno))
            {
                // This branch stores an empty host message list; no messages are copied from orig.
                dest.Item = new nfsetipos.ListaMensagemRetorno();
            }
            else if (orig.Item.GetType() == typeof(nfse_notainteligente.ListaMensagemRetornoLote))
            {
                dest.Item = new nfsetipos.ListaMensagemRetornoLote();
                ConverteListaMensagemRetornoLote((nfse_notainteligente.ListaMensagemRetornoLote)orig.Item, (nfsetipos.ListaMensagemRetornoLote)dest.Item);
            }
            else if (orig.Item.GetType() == typeof(nfse_notainteligente.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                // Only the first CompNfse of the reply is converted; the host list always has
                // exactly one entry, tagged versao 2.00.
                nfsetipos.tcCompNfse[] orignc = new nfsetipos.tcCompNfse[1];

                orignc[0] = new nfsetipos.tcCompNfse();
                nfse_notainteligente.ConsultarLoteRpsRespostaListaNfse nfse = (nfse_notainteligente.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                orignc[0].Nfse = new nfsetipos.tcNfse();
                orignc[0].Nfse.versao = "2.00";
                orignc[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_notainteligente.tcInfNfse nfseInfNfseOrig = nfse.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse nfseInfNfseDest = orignc[0].Nfse.InfNfse;

                ConverteNfse(nfseInfNfseOrig, nfseInfNfseDest);

                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = orignc;
            }
            return dest;
        }
        // ConsultarNfseRps
        public nfse_notainteligente.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig)
        {
            nfse_notainteligente.ConsultarNfseRpsEnvio dest = new nfse_notainteligente.ConsultarNfseRpsEnvio();

            dest.Prestador = new nfse_notainteligente.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();

            dest.Prestador.CpfCnpj.ItemElementName = (orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_notainteligente.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            return dest;
        }
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_notainteligente.ConsultarNfseRpsResposta orig, string psXml)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();

            return dest;
        }
        // ConsultarNfse
        public nfse_notainteligente.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(BeltaroConsultarNfseEnvio orig, string CodigoMunicipio)
        {
            // Both ends of the range pass through FormataNumeroNota with the municipality code
            // supplied by the caller.
            nfse_notainteligente.ConsultarNfseFaixaEnvio dest = new nfse_notainteligente.ConsultarNfseFaixaEnvio();

            dest.Prestador = new nfse_notainteligente.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();

            dest.Prestador.CpfCnpj.ItemElementName = (orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            dest.Faixa = new nfse_notainteligente.ConsultarNfseFaixaEnvioFaixa();
            dest.Faixa.NumeroNfseInicial = FormataNumeroNota(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial, CodigoMunicipio);
            dest.Faixa.NumeroNfseFinal = FormataNumeroNota(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal, CodigoMunicipio);
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        /// <summary>
        /// The branch is chosen by the runtime type of orig.Item, a message array or a list of
        /// notes; for a list, only the first note is converted into a one-entry array tagged versao
        /// 2.00.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_notainteligente.ConsultarNfseFaixaResposta orig, string psXml)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();

            if (orig.Item.GetType() == typeof(nfse_notainteligente.tcMensagemRetorno[]))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno(psXml, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            //================Converte CompNfse e Nfse==========================================

            if (orig.Item.GetType() == typeof(nfse_notainteligente.ConsultarNfseFaixaRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
                nfsetipos.tcCompNfse[] orignc = new nfsetipos.tcCompNfse[1];

                orignc[0] = new nfsetipos.tcCompNfse();
                nfse_notainteligente.ConsultarNfseFaixaRespostaListaNfse nfse = (nfse_notainteligente.ConsultarNfseFaixaRespostaListaNfse)orig.Item;
                orignc[0].Nfse = new nfsetipos.tcNfse();
                orignc[0].Nfse.versao = "2.00";
                orignc[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_notainteligente.tcInfNfse nfseInfNfseOrig = nfse.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse nfseInfNfseDest = orignc[0].Nfse.InfNfse;

                ConverteNfse(nfseInfNfseOrig, nfseInfNfseDest);

                //============================================================================
                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = orignc;
            }


            return dest;
        }

        // CancelarNfse
        public nfse_notainteligente.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            // The note number is reformatted by FormataNumeroNota using the request's own
            // municipality code, and CodigoCancelamento is always marked present.
            nfse_notainteligente.CancelarNfseEnvio dest = new nfse_notainteligente.CancelarNfseEnvio();


            dest.Pedido = new nfse_notainteligente.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_notainteligente.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_notainteligente.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_notainteligente.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = (orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.Cnpj) ? nfse_notainteligente.ItemChoiceType.Cnpj : nfse_notainteligente.ItemChoiceType.Cpf;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = FormataNumeroNota(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero, orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString());
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;


            return dest;
        }
        /// <summary>
        /// A tcRetCancelamento without NfseCancelamento returns a response with no Item. Otherwise
        /// the confirmation becomes a one-element array tagged versao 2.00, and the CPF/CNPJ is
        /// always labeled Cnpj whatever choice the reply carried. origConfirmacao must be non-null.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_notainteligente.CancelarNfseResposta orig, string psXml)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();


            if (orig.Item.GetType() == typeof(nfse_notainteligente.tcMensagemRetorno[]))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno(psXml, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }

            if (orig.Item.GetType() == typeof(nfse_notainteligente.tcRetCancelamento))
            {
                nfse_notainteligente.tcRetCancelamento origRetCancelamento = (nfse_notainteligente.tcRetCancelamento)orig.Item;
                if (origRetCancelamento.NfseCancelamento == null)
                    return dest;
                nfsetipos.RetCancelamento destRetCancelamento = new nfsetipos.RetCancelamento();
                destRetCancelamento.NfseCancelamento = new nfsetipos.tcCancelamentoNfse[1];
                destRetCancelamento.NfseCancelamento[0] = new nfsetipos.tcCancelamentoNfse();
                destRetCancelamento.NfseCancelamento[0].versao = "2.00";
                nfsetipos.tcConfirmacaoCancelamento destConfCanc = new nfsetipos.tcConfirmacaoCancelamento();
                nfse_notainteligente.tcCancelamentoNfse origCancelamentoNfse = origRetCancelamento.NfseCancelamento;
                nfse_notainteligente.tcConfirmacaoCancelamento origConfirmacao = origCancelamentoNfse.Confirmacao;
                // The pedido is copied only when both Pedido and InfPedidoCancelamento exist;
                // DataHora is copied either way.
                if (origConfirmacao.Pedido != null && origConfirmacao.Pedido.InfPedidoCancelamento != null)
                {
                    destConfCanc.Pedido = new nfsetipos.tcPedidoCancelamento();
                    destConfCanc.Pedido.InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento();
                    nfsetipos.tcInfPedidoCancelamento destInfPedCanc = destConfCanc.Pedido.InfPedidoCancelamento;
                    nfse_notainteligente.tcInfPedidoCancelamento origInfPedCanc = origConfirmacao.Pedido.InfPedidoCancelamento;
                    destInfPedCanc.Id = origInfPedCanc.Id;
                    destInfPedCanc.CodigoCancelamento = origInfPedCanc.CodigoCancelamento;
                    destInfPedCanc.CodigoCancelamentoSpecified = true;
                    if (origInfPedCanc.IdentificacaoNfse != null)
                    {
                        destInfPedCanc.IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse();
                        if (origInfPedCanc.IdentificacaoNfse.CpfCnpj != null)
                        {
                            destInfPedCanc.IdentificacaoNfse.CpfCnpj = new nfsetipos.tcCpfCnpj();
                            destInfPedCanc.IdentificacaoNfse.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                            destInfPedCanc.IdentificacaoNfse.CpfCnpj.Item = origInfPedCanc.IdentificacaoNfse.CpfCnpj.Item;
                        }
                        destInfPedCanc.IdentificacaoNfse.InscricaoMunicipal = origInfPedCanc.IdentificacaoNfse.InscricaoMunicipal;
                        destInfPedCanc.IdentificacaoNfse.CodigoMunicipio = origInfPedCanc.IdentificacaoNfse.CodigoMunicipio;
                        destInfPedCanc.IdentificacaoNfse.Numero = origInfPedCanc.IdentificacaoNfse.Numero;
                    }
                }
                destConfCanc.DataHora = origConfirmacao.DataHora;
                destRetCancelamento.NfseCancelamento[0].Confirmacao = destConfCanc;
                dest.Item = destRetCancelamento;

            }
            return dest;
        }


        //
        //   Outros Metodos de Converção
        //

        private void ConverteListaMensagemRetorno(string psXml, nfsetipos.ListaMensagemRetorno dest)
        {
        }
        /// <summary>
        /// Copies each lot message with its RPS identification; null or empty input leaves
        /// dest.MensagemRetorno untouched. Each source message must carry IdentificacaoRps.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(nfse_notainteligente.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
        {
            if (orig.MensagemRetorno != null && orig.MensagemRetorno.Length > 0)
            {
                dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
                for (int i = 0; i < orig.MensagemRetorno.Length; i++)
                {
                    dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
                    dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                    dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                    dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                    dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                    dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                    dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                }
            }
        }
        /// <summary>
        /// Fills a tcInfNfse the caller already created. NfseSubstituida and OutrasInformacoes are
        /// cleared, the RPS status is fixed at 1 and the prestador is always labeled Cnpj.
        /// PrestadorServico must be non-null because its Endereco is read without a check.
        /// </summary>
        private void ConverteNfse(nfse_notainteligente.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null; //somente se tiver a informação no retorno
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }

            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;
            if (nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                // Convert.ToInt16 turns a null country code into 0, and 0 then marks the code as
                // not specified; non-numeric text throws FormatException.
                nfseDest.EnderecoPrestadorServico.CodigoPais = Convert.ToInt16(nfseOrig.PrestadorServico.Endereco.CodigoPais);
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = nfseDest.EnderecoPrestadorServico.CodigoPais != 0;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }

            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }

            if (nfseOrig.DeclaracaoPrestacaoServico != null)
            {
                nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
                nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
                nfsetipos.tcInfDeclaracaoPrestacaoServico infDeclProsDest = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
                nfse_notainteligente.tcInfDeclaracaoPrestacaoServico infDeclProsOrig = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
                infDeclProsDest.Rps = new nfsetipos.tcInfRps();
                infDeclProsDest.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                infDeclProsDest.Rps.IdentificacaoRps.Numero = infDeclProsOrig.Rps.IdentificacaoRps.Numero;
                infDeclProsDest.Rps.IdentificacaoRps.Serie = infDeclProsOrig.Rps.IdentificacaoRps.Serie;
                infDeclProsDest.Rps.IdentificacaoRps.Tipo = infDeclProsOrig.Rps.IdentificacaoRps.Tipo;
                infDeclProsDest.Rps.DataEmissao = infDeclProsOrig.Rps.DataEmissao;
                infDeclProsDest.Rps.Status = 1;
                infDeclProsDest.Rps.RpsSubstituido = null;
                infDeclProsDest.Competencia = infDeclProsOrig.Competencia;
                if (infDeclProsOrig.Servico != null)
                {
                    infDeclProsDest.Servico = new nfsetipos.tcDadosServico();
                    nfse_notainteligente.tcDadosServico serOrig = infDeclProsOrig.Servico;
                    nfsetipos.tcDadosServico serDest = infDeclProsDest.Servico;
                    if (serOrig.Valores != null)
                    {
                        infDeclProsDest.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                        nfse_notainteligente.tcValoresDeclaracaoServico valOrig = serOrig.Valores;
                        nfsetipos.tcValoresDeclaracaoServico valDest = serDest.Valores;
                        valDest.ValorServicos = valOrig.ValorServicos;
                        valDest.ValorDeducoesSpecified = valOrig.ValorDeducoesSpecified;
                        valDest.ValorDeducoes = valOrig.ValorDeducoes;
                        valDest.ValorPisSpecified = valOrig.ValorPisSpecified;
                        valDest.ValorPis = valOrig.ValorPis;
                        valDest.ValorCofinsSpecified = valOrig.ValorCofinsSpecified;
                        valDest.ValorCofins = valOrig.ValorCofins;
                        valDest.ValorInssSpecified = valOrig.ValorInssSpecified;
                        valDest.ValorInss = valOrig.ValorInss;
                        valDest.ValorIrSpecified = valOrig.ValorIrSpecified;
                        valDest.ValorIr = valOrig.ValorIr;
                        valDest.ValorCsllSpecified = valOrig.ValorCsllSpecified;
                        valDest.ValorCsll = valOrig.ValorCsll;
                        valDest.OutrasRetencoesSpecified = valOrig.OutrasRetencoesSpecified;
                        valDest.OutrasRetencoes = valOrig.OutrasRetencoes;
                        valDest.ValorIssSpecified = valOrig.ValorIssSpecified;
                        valDest.ValorIss = valOrig.ValorIss;
                        valDest.AliquotaSpecified = valOrig.AliquotaSpecified;
                        valDest.Aliquota = valOrig.Aliquota;
                        valDest.DescontoIncondicionadoSpecified = valOrig.DescontoIncondicionadoSpecified;
                        valDest.DescontoIncondicionado = valOrig.DescontoIncondicionado;
                        valDest.DescontoCondicionadoSpecified = valOrig.DescontoCondicionadoSpecified;
                        valDest.DescontoCondicionado = valOrig.DescontoCondicionado;
                    }
                    serDest.IssRetido = serOrig.IssRetido;
                    serDest.ResponsavelRetencaoSpecified = serDest.ResponsavelRetencaoSpecified;
                    serDest.ResponsavelRetencao = serDest.ResponsavelRetencao;
                    serDest.ItemListaServico = serOrig.ItemListaServico;
                    serDest.CodigoCnaeSpecified = serOrig.CodigoCnaeSpecified;
                    serDest.CodigoCnae = serOrig.CodigoCnae;
                    serDest.CodigoTributacaoMunicipio = serOrig.CodigoTributacaoMunicipio;
                    serDest.Discriminacao = serOrig.Discriminacao;
                    serDest.CodigoMunicipio = serOrig.CodigoMunicipio;
                    serDest.CodigoPais = serOrig.CodigoPais;
                    serDest.ExigibilidadeISS = serOrig.ExigibilidadeISS;
                    serDest.MunicipioIncidenciaSpecified = serOrig.MunicipioIncidenciaSpecified;
                    serDest.MunicipioIncidencia = serOrig.MunicipioIncidencia;
                    serDest.NumeroProcesso = serOrig.NumeroProcesso;
                }
                if (infDeclProsOrig.Prestador != null)
                {
                    infDeclProsDest.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                    infDeclProsDest.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                    // The prestador is always labeled Cnpj, whatever choice the source held.
                    infDeclProsDest.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.Cnpj;
                    infDeclProsDest.Prestador.CpfCnpj.Item = infDeclProsOrig.Prestador.CpfCnpj.Item;
                    infDeclProsDest.Prestador.InscricaoMunicipal = infDeclProsOrig.Prestador.InscricaoMunicipal;
                }
                if (infDeclProsOrig.TomadorServico != null)
                {
                    infDeclProsDest.Tomador = new nfsetipos.tcDadosTomador();
                    infDeclProsDest.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                    infDeclProsDest.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();

                    // Tomador is always created with IdentificacaoTomador and CpfCnpj, so the
                    // source tomador must carry both.
                    infDeclProsDest.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = 
                        (infDeclProsOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_notainteligente.ItemChoiceType.Cnpj) ? 
                        nfsetipos.ItemChoiceType.Cnpj : nfsetipos.ItemChoiceType.Cpf;
                    infDeclProsDest.Tomador.IdentificacaoTomador.CpfCnpj.Item = infDeclProsOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.Item;
                    infDeclProsDest.Tomador.IdentificacaoTomador.InscricaoMunicipal = infDeclProsOrig.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                    infDeclProsDest.Tomador.RazaoSocial = infDeclProsOrig.TomadorServico.RazaoSocial;
                    if (infDeclProsOrig.TomadorServico.Endereco != null)
                    {
                        infDeclProsDest.Tomador.Endereco = new nfsetipos.tcEndereco();

                        infDeclProsDest.Tomador.Endereco.Endereco = infDeclProsOrig.TomadorServico.Endereco.Endereco;
                        infDeclProsDest.Tomador.Endereco.Numero = infDeclProsOrig.TomadorServico.Endereco.Numero;
                        infDeclProsDest.Tomador.Endereco.Complemento = infDeclProsOrig.TomadorServico.Endereco.Complemento;
                        infDeclProsDest.Tomador.Endereco.Bairro = infDeclProsOrig.TomadorServico.Endereco.Bairro;
                        infDeclProsDest.Tomador.Endereco.CodigoMunicipioSpecified = infDeclProsOrig.TomadorServico.Endereco.CodigoMunicipioSpecified;
                        infDeclProsDest.Tomador.Endereco.CodigoMunicipio = infDeclProsOrig.TomadorServico.Endereco.CodigoMunicipio;
                        infDeclProsDest.Tomador.Endereco.Uf = infDeclProsOrig.TomadorServico.Endereco.Uf;
                        // Example: CodigoPais "1058" gives Specified true and the value 1058,
                        // while null gives Specified false and, through Convert.ToInt16, the value
                        // 0.
                        infDeclProsDest.Tomador.Endereco.CodigoPaisSpecified = infDeclProsOrig.TomadorServico.Endereco.CodigoPais != null && infDeclProsOrig.TomadorServico.Endereco.CodigoPais != "";
                        infDeclProsDest.Tomador.Endereco.CodigoPais = Convert.ToInt16(infDeclProsOrig.TomadorServico.Endereco.CodigoPais);
                        infDeclProsDest.Tomador.Endereco.Cep = infDeclProsOrig.TomadorServico.Endereco.Cep.ToString();

                    }
                    if (infDeclProsOrig.TomadorServico.Contato != null)
                    {
                        infDeclProsDest.Tomador.Contato = new nfsetipos.tcContato();
                        infDeclProsDest.Tomador.Contato.Email = infDeclProsOrig.TomadorServico.Contato.Email;
                        infDeclProsDest.Tomador.Contato.Telefone = infDeclProsOrig.TomadorServico.Contato.Telefone;
                    }
                }
                // Intermediary and construction data are never carried into the host model.
                infDeclProsDest.Intermediario = null;
                infDeclProsDest.ConstrucaoCivil = null;
                infDeclProsDest.RegimeEspecialTributacaoSpecified = infDeclProsOrig.RegimeEspecialTributacaoSpecified;
                infDeclProsDest.RegimeEspecialTributacao = infDeclProsOrig.RegimeEspecialTributacao;
                infDeclProsDest.OptanteSimplesNacional = infDeclProsOrig.OptanteSimplesNacional;
                infDeclProsDest.IncentivoFiscal = infDeclProsOrig.IncentivoFiscal;
            }
        }

        /// <summary>
        /// Reads messages straight from the raw reply: each element whose qualified name is exactly
        /// MensagemRetorno becomes one entry, in document order.
        /// </summary>
        private void ConverteListaMensagemRetornoLoteXml(string psXml, nfsetipos.ListaMensagemRetornoLote dest)
        {
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps LoadXml from fetching external DTDs or entities referenced
            // by the reply.
            doc.XmlResolver = null;
            doc.LoadXml(psXml);

            XmlNodeList msg = doc.GetElementsByTagName("MensagemRetorno");

            dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[msg.Count];

            for (int i = 0; i < msg.Count; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                // Each message's first child must contain Numero, Serie and Tipo elements; a
                // missing one makes the indexer return null and the access throw.
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = msg[i].FirstChild["Numero"].InnerText;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = msg[i].FirstChild["Serie"].InnerText;
                // Tipo must parse as a signed byte, for example "1"; text outside -128 to 127
                // throws.
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = SByte.Parse(msg[i].FirstChild["Tipo"].InnerText);
                dest.MensagemRetorno[i].Codigo = msg[i]["Codigo"].InnerText;
                dest.MensagemRetorno[i].Mensagem = msg[i]["Mensagem"].InnerText;
            }
        }

        /// <summary>
        /// Rebuilds the reply to a lot submission as EnviarLoteRpsResposta text. Priority: a
        /// CodigoErro element first, then any MensagemRetorno, otherwise the success fields
        /// NumeroLote, DataRecebimento and Protocolo. Any exception, including an unparsable reply
        /// or a missing success field, yields a fixed E99 message.
        /// </summary>
        private string converteEnviarLoteRpsRespostaOrig(string respPref, BeltaroEnviarLoteRpsEnvio envio)
        {
            String resposta = "";
            String respConLote = "";
            String cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            XmlNodeList Protocolo = null;
            XmlNodeList NumeroLote = null;
            XmlNodeList DataRecebimento = null;
            XmlNodeList mensagem = null;
            XmlNodeList CodErro = null;
            XmlNodeList MenErro = null;

            try
            {
                doc.LoadXml(respPref);
                // The "*" namespace argument matches elements by local name in any namespace, so
                // both prefixed and default-namespaced replies are found.
                Protocolo = doc.GetElementsByTagName("Protocolo", "*");
                NumeroLote = doc.GetElementsByTagName("NumeroLote", "*");
                DataRecebimento = doc.GetElementsByTagName("DataRecebimento", "*");
                mensagem = doc.GetElementsByTagName("MensagemRetorno", "*");
                CodErro = doc.GetElementsByTagName("CodigoErro", "*");
                MenErro = doc.GetElementsByTagName("MensagemErro", "*");
                if (CodErro != null && CodErro.Count > 0)
                {
                    // Only the first CodigoErro and the first MensagemErro are reported; a
                    // CodigoErro without any MensagemErro throws and ends in the catch.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + CodErro[0].InnerText + "</Codigo><Mensagem>" + MenErro[0].InnerText + "</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                    respConLote = "<ConsultarLoteRpsResposta><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><mensagem>" + MenErro[0].InnerText + "</mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
                else if (mensagem != null && mensagem.Count > 0)
                {
                    string xmlCorrecoes = "";
                    //<MensagemRetorno><Codigo>EE04</Codigo><Mensagem> O elemento Numero do tipo tcIdentificacaoRps do elemento IdentificacaoRps do tipo tcInfRps do elemento Rps do tipo tcInfDeclaracaoPrestacaoServico do elemento InfDeclaracaoPrestacaoServic</Mensagem><Correcao>.</Correcao></MensagemRetorno>
                    foreach (XmlNode msg in mensagem)
                    {
                        // Code and text are taken by child position, first and second, not by
                        // element name; Correcao is always a single dot.
                        xmlCorrecoes += "<MensagemRetorno><Codigo>" + msg.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + msg.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + "." + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + xmlCorrecoes + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
                    respConLote = "<ConsultarLoteRpsResposta><Situacao>3</Situacao><ListaMensagemRetorno>" + xmlCorrecoes + "<ListaMensagemRetorno><ConsultarLoteRpsResposta>";

                }
                else
                {
                    // Only the first occurrence of each success field is used; a reply missing any
                    // of them throws into the catch.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + NumeroLote[0].InnerText + "</NumeroLote><DataRecebimento>" + DataRecebimento[0].InnerText + "</DataRecebimento><Protocolo>" + Protocolo[0].InnerText + "</Protocolo></EnviarLoteRpsResposta>";

                }
            }
            catch
            {
                Log.WriteLine("Nota com erro 2: catch");
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_notainteligente</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }
            return resposta;
        }
        /// <summary>
        /// Rebuilds a lot-query reply as ConsultarLoteRpsResposta text: any MensagemRetorno makes
        /// an error list with Situacao 3, or 2 when a code is E92 or E180; otherwise MontaCompNfse
        /// builds the note and Situacao is 4. Exceptions give an E99 message with Situacao 1.
        /// </summary>
        public string ConverteConsultarLoteRpsRespostaOrig(string respPref, BeltaroConsultarLoteRpsEnvio envio)
        {
            string resposta = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNodeList Numero = null;
                XmlNodeList mensagem = null;
                try
                {
                    doc.LoadXml(respPref);
                }
                catch
                {
                    // When the first parse fails it retries once with an XML declaration
                    // prepended; a second failure reaches the outer catch.
                    respPref = "<?xml version=\"1.0\"?>" + respPref;
                    doc.LoadXml(respPref);
                }
                Numero = doc.GetElementsByTagName("Numero", "*");
                mensagem = doc.GetElementsByTagName("MensagemRetorno", "*");


                if (mensagem != null && mensagem.Count > 0)
                {
                    string xmlCorrecoes = "";
                    string situacao = "3";
                    //<MensagemRetorno><Codigo>EE04</Codigo><Mensagem> O elemento Numero do tipo tcIdentificacaoRps do elemento IdentificacaoRps do tipo tcInfRps do elemento Rps do tipo tcInfDeclaracaoPrestacaoServico do elemento InfDeclaracaoPrestacaoServic</Mensagem><Correcao>.</Correcao></MensagemRetorno>
                    foreach (XmlNode msg in mensagem)
                    {
                        // Correcao repeats the message text from the second child; the first child
                        // is taken as the code.
                        xmlCorrecoes += "<MensagemRetorno><Codigo>" + msg.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + msg.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + msg.ChildNodes.Item(1).InnerText + "</Correcao></MensagemRetorno>";
                        //Status da nota não permite alteração.
                        if (msg.ChildNodes.Item(0).InnerText.Equals("E92") || msg.ChildNodes.Item(0).InnerText.Equals("E180"))
                            situacao = "2";

                    }
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>" + situacao + "</Situacao><ListaMensagemRetorno>" + xmlCorrecoes + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
                else
                {

                    string compNfse;

                    // The CNPJ comes from the request, not the reply, and it both selects the
                    // note-number format and names the stored files.
                    compNfse = MontaCompNfse(respPref, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item);

                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" +
                              compNfse + "</ListaNfse>" +
                              "</ConsultarLoteRpsResposta>";




                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLine("Nota com erro 2(catch): " + ex.Message);
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_notainteligente</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
            return resposta;
        }


        /// <summary>
        /// Builds a minimal CompNfse fragment from a provider reply and saves it twice in the lotes
        /// folder. Numero, CodigoVerificacao and OptanteSimplesNacional are matched by local name
        /// in any namespace, IdentificacaoRps and DataEmissao only by exact qualified name. The
        /// first match of each is used, so when both note and RPS carry Numero, the earlier one in
        /// document order wins.
        /// </summary>
        public static string MontaCompNfse(string respPrefeitura,string cnpj)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(respPrefeitura);

            XmlNodeList Numero = doc.GetElementsByTagName("Numero", "*");
            XmlNodeList CodigoVerificacao = doc.GetElementsByTagName("CodigoVerificacao", "*");
            XmlNodeList IdentificacaoRPS = doc.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList DataEmissao = doc.GetElementsByTagName("DataEmissao");
            XmlNodeList OptanteSimplesNacional = doc.GetElementsByTagName("OptanteSimplesNacional", "*");

            // RPS number, series and type are read by child positions 0, 1 and 2 of the first
            // IdentificacaoRps, not by element name.
            string numeroRps = IdentificacaoRPS[0].ChildNodes[0].InnerText;
            string serieRPS = IdentificacaoRPS[0].ChildNodes[1].InnerText;
            string tipoRps = IdentificacaoRPS[0].ChildNodes[2].InnerText;
            // The first DataEmissao serves as note date, RPS date and Competencia alike.
            string Competencia = DataEmissao[0].InnerText;

            string numeroPreNota = "";

            // Unless the CNPJ's configuration sets numeroNotaPrefeitura to "s", the number is
            // shortened by retornaNumeroNfse; with "s" the provider's number is kept as is.
            if (!CarregaParamNumeroNotaPrefeitura(cnpj))
            {
                numeroPreNota = retornaNumeroNfse(Numero[0].InnerText);
            }
            else
                numeroPreNota = Numero[0].InnerText;


            // IncentivoFiscal is always sent as 2, whatever the reply contains.
            string IncentivoFiscal = "2";

            // A date-only value of 10 characters such as yyyy-MM-dd gets T00:00:00 appended; a
            // value of 12 characters or more is left unchanged.
            if (Competencia.Length < 12)
                Competencia += "T00:00:00";

            //checa dados do opcionaste simples nacional



            string compNfse = "<CompNfse><Nfse><InfNfse><Numero>" + numeroPreNota + "</Numero><CodigoVerificacao>" + CodigoVerificacao[0].InnerText + "</CodigoVerificacao><DataEmissao>" + Competencia + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + "</Numero><Serie>" + serieRPS + "</Serie><Tipo>" + tipoRps + "</Tipo></IdentificacaoRps><DataEmissao>" + Competencia + "</DataEmissao> <Status>1</Status></Rps><Competencia>" + Competencia + "</Competencia>";
            if (OptanteSimplesNacional != null && OptanteSimplesNacional.Count > 0)
                compNfse = compNfse + "<OptanteSimplesNacional>" + OptanteSimplesNacional[0].InnerText + "</OptanteSimplesNacional>";
            compNfse = compNfse + "<IncentivoFiscal>" + IncentivoFiscal + "</IncentivoFiscal>";
            compNfse += "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";

            // Grava o arquivo usando cnpj e Numero da nota
            string chave = cnpj + "." + Numero[0].InnerText + ".xml";
            // The lotes folder must already exist, since StreamWriter does not create directories;
            // an existing file with the same key is overwritten.
            StreamWriter sw = new StreamWriter(Path.Combine("lotes", chave));
            sw.WriteLine(compNfse);
            sw.Close();

            // Grava o no arquivo usando cnpj e Numero RPS
            chave = cnpj + "." + numeroRps + "." + serieRPS + ".xml";
            sw = new StreamWriter(Path.Combine("lotes", chave));
            sw.WriteLine(compNfse);
            sw.Close();


            
            return compNfse;
        }
        /// <summary>
        /// Normalizes a note number to a plain integer string. Trimmed input longer than 11
        /// characters loses its first four: 123400000000056 becomes 00000000056, parsed as 56. The
        /// value is then parsed as Int32, and if that fails the first character is dropped and
        /// parsing tried once more, so A123 gives 123. Empty input gives 0.
        /// </summary>
        public static string retornaNumeroNfse(string numeroNfse)
        {
            int numero = 0;
            if (numeroNfse.Trim().Length > 11)
            {
                numeroNfse = Int64.Parse(numeroNfse.Substring(4)).ToString();
            }
            if (numeroNfse != null && numeroNfse != "")
            {
                try
                {
                    numero = Int32.Parse(numeroNfse);
                }
                catch
                {
                    numero = Int32.Parse(numeroNfse.Substring(1));
                }
            }
            return numero.ToString();
        }
        /// <summary>
        /// Same pattern as the lot query: any Numero element means success and the note is rebuilt
        /// by MontaCompNfse, which also rewrites the lotes files; otherwise MensagemRetorno entries
        /// are copied with Correcao repeating the message text.
        /// </summary>
        public string ConverteConsultarNfseRpsRespostaOrig(string respPref, BeltaroConsultarNfseRpsEnvio envio)
        {
            string resposta = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNodeList Numero = null;

                try
                {
                    doc.LoadXml(respPref);
                }
                catch
                {
                    respPref = "<?xml version=\"1.0\"?>" + respPref;
                    doc.LoadXml(respPref);
                }
                Numero = doc.GetElementsByTagName("Numero", "*");
                if (Numero != null && Numero.Count > 0)
                {

                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                MontaCompNfse(respPref,envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item) +
                                 "</ConsultarNfseRpsResposta>";



                }
                else
                {
                    XmlNodeList MensagemRetorno = doc.GetElementsByTagName("MensagemRetorno", "*");
                    string xmlCorrecoes = "";
                    foreach (XmlNode msg in MensagemRetorno)
                    {
                        xmlCorrecoes += "<MensagemRetorno><Codigo>" + msg.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + msg.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + msg.ChildNodes.Item(1).InnerText + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + xmlCorrecoes + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteLine("Nota com erro 2(catch): " + ex.Message);
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_notainteligente</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }

            return resposta;
        }
        /// <summary>
        /// Like the RPS variant, but each message's Correcao comes from its third child, so every
        /// message needs at least three children or the catch yields E99.
        /// </summary>
        public string ConverteConsultarNfseFaixaRespostaOrig(string respostanotainteligente, BeltaroConsultarNfseEnvio envio)
        {
            string resposta = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNodeList Numero = null;

                try
                {
                    doc.LoadXml(respostanotainteligente);
                }
                catch
                {
                    respostanotainteligente = "<?xml version=\"1.0\"?>" + respostanotainteligente;
                    doc.LoadXml(respostanotainteligente);
                }
                Numero = doc.GetElementsByTagName("Numero", "*");
                if (Numero != null && Numero.Count > 0)
                {
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                MontaCompNfse(respostanotainteligente, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item) +
                                "</ConsultarNfseFaixaResposta>";

                }
                else
                {
                    XmlNodeList MensagemRetorno = doc.GetElementsByTagName("MensagemRetorno", "*");
                    string xmlCorrecoes = "";
                    foreach (XmlNode msg in MensagemRetorno)
                    {
                        xmlCorrecoes += "<MensagemRetorno><Codigo>" + msg.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + msg.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + msg.ChildNodes.Item(2).InnerText + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + xmlCorrecoes + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";

                }
            }
            catch
            {
                Log.WriteLine("Nota com erro 2: catch");
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_notainteligente</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }

            return resposta;
        }

        /// <summary>
        /// Any Numero element in the reply is taken as a successful cancellation and handed to
        /// MontaRetCancelamento; unlike the query converters there is no retry with a prepended
        /// declaration.
        /// </summary>
        public string ConverteCancelarNfseRespostaOrig(string respPref, BeltaroCancelarNfseEnvio envio)
        {
            string resposta = "";
            try
            {

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNodeList Numero = null;
                doc.LoadXml(respPref);
                Numero = doc.GetElementsByTagName("Numero", "*");
                if (Numero != null && Numero.Count > 0)
                {

                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                    MontaRetCancelamento(respPref, envio) +
                    "</CancelarNfseResposta>";

                }
                else
                {
                    XmlNodeList MensagemRetorno = doc.GetElementsByTagName("MensagemRetorno", "*");
                    string xmlCorrecoes = "";
                    foreach (XmlNode msg in MensagemRetorno)
                    {
                        xmlCorrecoes += "<MensagemRetorno><Codigo>" + msg.ChildNodes.Item(0).InnerText + "</Codigo><Mensagem>" + msg.ChildNodes.Item(1).InnerText + "</Mensagem><Correcao>" + msg.ChildNodes.Item(1).InnerText + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" + xmlCorrecoes + "</ListaMensagemRetorno></CancelarNfseResposta>";
                }
            }
            catch
            {
                Log.WriteLine("Nota com erro 2: catch");
                resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_notainteligente</Mensagem><Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
            return resposta;
        }



        /// <summary>
        /// Assembles RetCancelamento from the first Cnpj, DataHora, Numero, InscricaoMunicipal and
        /// CodigoCancelamento found by local name anywhere in the reply, and the municipality code
        /// from the original request. A missing element makes the indexer return null and the
        /// access throw, which the caller turns into E99. The version attribute written is 2.01.
        /// </summary>
        public static string MontaRetCancelamento(string respPrefeitura, BeltaroCancelarNfseEnvio envio)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(respPrefeitura);

            XmlNodeList cnpj = doc.GetElementsByTagName("Cnpj", "*");
            XmlNodeList datahora = doc.GetElementsByTagName("DataHora", "*");
            XmlNodeList Numero = doc.GetElementsByTagName("Numero", "*");
            XmlNodeList InscricaoMunicipal = doc.GetElementsByTagName("InscricaoMunicipal", "*");
            XmlNodeList CodigoCancelamento = doc.GetElementsByTagName("CodigoCancelamento", "*");
            return "<RetCancelamento><NfseCancelamento versao=\"2.01\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + Numero[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj[0].InnerText + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + InscricaoMunicipal[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString() + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + CodigoCancelamento[0].InnerText + "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + datahora[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";
        }
        public nfsetipos.ConsultarLoteRpsResposta ConverteEnviarLoteRpsSincronoRespostaOrig(nfse_notainteligente.EnviarLoteRpsSincronoResposta orig, string cnpj)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();

            return dest;
        }

        // Métodos Acessórios

        private void GravaRetornoConsultarLote(string resposta, string chave)
        {
            // salvar respostaPref com CNPJ e rps numero
            StreamWriter sw = new StreamWriter(@"lotes\" + chave);
            // Writes the text plus a line break to lotes\chave using a backslash separator,
            // overwriting any existing file.
            sw.WriteLine(resposta);
            sw.Close();
        }


        /// <summary>
        /// Reads lotes/&lt;chave&gt;.xml and returns its OuterXml with achou true. A missing folder
        /// or file returns a code 99 ListaMensagemRetorno naming the key; a file that exists but is
        /// not loadable XML gives the same text through the catch, with achou still false.
        /// </summary>
        private string BuscaNotaPorProtocolo(string chave, out bool achou)
        {
            string resposta = "";
            achou = false;
            try
            {
                if (Directory.Exists(@"lotes") && File.Exists(Path.Combine("lotes", chave + ".xml")))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Path.Combine("lotes", chave + ".xml"));
                    resposta = doc.OuterXml;
                    achou = true;
                }
                else
                {
                    resposta = "<ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + chave + " não encontrado na pasta lotes!</Mensagem><Correcao>Pesquise outro arquivo</Correcao></MensagemRetorno></ListaMensagemRetorno>";
                }
                return resposta;
            }
            catch
            {
                return "<ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + chave + " não encontrado na pasta lotes!</Mensagem><Correcao>Pesquise outro arquivo</Correcao></MensagemRetorno></ListaMensagemRetorno>";
            }

        }


        /// <summary>
        /// Builds CNPJ.rps&lt;number&gt; keys, passing the RPS through Int32 so 007 and 7 give the
        /// same key, 12345678000100.rps7; non-numeric input is logged and yields the fixed key xxx.
        /// </summary>
        private static string MontaChaveRps(string cnpj, string rps)
        {
            int rpsInt = 0;
            if (Int32.TryParse(rps, out rpsInt))
            {
                return cnpj + ".rps" + rpsInt.ToString();
            }
            else
            {
                Log.WriteLine("ERRO ao converter RPS para int: " + rps);
                return "xxx";
            }
        }

        /// <summary>
        /// Only municipality code 3143302 changes the number: one starting with 2015 becomes 20159
        /// followed by everything after its fifth character, left-padded with zeros to 10, so
        /// 201500000000042 becomes 201590000000042. For that code the number needs at least four
        /// characters. An empty code is only logged, and the number is returned unchanged.
        /// </summary>
        private string FormataNumeroNota(string Numero, string CodigoMunicipio)
        {
            if (CodigoMunicipio == "")
            {
                Log.WriteLine("Favor informar Código Município na Chave do Configurador.");
            }
            if (CodigoMunicipio == "3143302")
            {
                if (Numero.Substring(0, 4) == "2015")
                {
                    Numero = "20159" + Numero.Substring(5).PadLeft(10, '0');

                }
            }
            return Numero;
        }

        /// <summary>
        /// Reads integrador_nfse.xml from the working directory on every call. The node after the
        /// document's first child is taken as the list of configurations; in each entry the first
        /// child is compared with the CNPJ, and on a match a following sibling named
        /// numeroNotaPrefeitura supplies the flag. Only the exact text "s" returns true, and with
        /// several matches the last one wins.
        /// </summary>
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            // Buscar o CNPJ na seção de configurações.
            XmlDocument doc = new XmlDocument();
            doc.Load(@"integrador_nfse.xml");
            XmlNode Configuracoes = doc.FirstChild.NextSibling;
            string respConsultaNota = "";
            foreach (XmlNode xmlConfig in Configuracoes)
            {
                XmlNode cpfCnpj = xmlConfig.FirstChild;
                if (cpfCnpj.InnerText.Equals(cnpj))
                {
                    cpfCnpj = cpfCnpj.NextSibling;
                    while (cpfCnpj != null)
                    {
                        if (cpfCnpj.LocalName.Equals("numeroNotaPrefeitura"))
                            respConsultaNota = cpfCnpj.InnerText;
                        cpfCnpj = cpfCnpj.NextSibling;
                    }
                }
            }
            return (respConsultaNota.Equals("s"));
        }

        /// <summary>
        /// Posts the request inside a SOAP envelope whose default namespace is the URL with "wsdl"
        /// replaced by "action". The body element is named after the operation and holds a Body
        /// element whose text is the request XML in CDATA. The response body is returned as raw
        /// text, without any SOAP unwrapping.
        /// </summary>
        private string Transmite(string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, string operacao, string soap)
        {

            if (url.Contains("treino"))
                soap.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "xmlns=\"https://homologacao.facilitaiss.com.br/nfse_v2.02.xsd\"");
            else
                soap.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "xmlns=\"https://producao.facilitaiss.com.br/nfse_v2.02.xsd\"");

            // Example: for operacao RecepcionarLoteRps the body becomes RecepcionarLoteRps, then
            // Body, then the CDATA text. An exact short XML declaration and the xsd and nfse
            // namespace attributes are removed from the request by plain text replacement.
            soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"" + url.Replace("wsdl","action") + "\"><soapenv:Body><"+operacao+"><Body><![CDATA[" +
                    soap.Replace("<?xml version=\"1.0\"?>", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "").Replace(" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"", "") +
                    "]]></Body></" + operacao + "></soapenv:Body></soapenv:Envelope>";

            // The whole envelope, including signed content and tomador data, goes to the log.
            Log.WriteLine("SOAP: " + soap);
                       
            System.Net.HttpWebRequest httpoReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

            // Forces TLS 1.2 process-wide, replacing the wider set chosen in BeltaroEnviarLoteRps
            // before this request connects.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // The scheme check here is case-insensitive, unlike the StartsWith checks in the entry
            // points.
            if (url.ToLower().StartsWith("https") && certificado != null)
            {
                httpoReq.ClientCertificates.Add(certificado);
            }
            httpoReq.Method = "POST";
            httpoReq.ContentType = "text/xml; charset=utf-8";
            // SOAPAction carries the bare operation name, such as CancelarNfse, without quotes.
            httpoReq.Headers.Add("SOAPAction", operacao);



            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] bytes;
            bytes = encoding.GetBytes(soap);
            // ContentLength is the UTF-8 byte count, not the character count, so accented text is
            // measured correctly.
            httpoReq.ContentLength = bytes.Length;

            // Get Stream object 
            Stream newStream = httpoReq.GetRequestStream();

            // Write Xml into Stream object
            newStream.Write(bytes, 0, bytes.Length);
            newStream.Close();

            //ENVIA InfoCons
            System.Net.WebResponse httpoResp;
            // GetResponse throws WebException on HTTP error statuses, and the exception propagates
            // to the calling entry point.
            httpoResp = httpoReq.GetResponse();

            // With no encoding argument StreamReader reads UTF-8, switching only when a byte-order
            // mark says otherwise.
            StreamReader respReader = new StreamReader(httpoResp.GetResponseStream());
            string XmlResposta = respReader.ReadToEnd();
            respReader.Close();

            return XmlResposta;
        }

        /// <summary>
        /// Returns the trimmed inner text of the first nfseDadosMsg element in any namespace, or an
        /// empty string when there is none; text that is not XML throws from LoadXml.
        /// </summary>
        private string retiraSOAP(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            XmlNodeList envio = doc.GetElementsByTagName("nfseDadosMsg", "*");
            if (envio != null && envio.Count > 0)
            {
                return envio[0].InnerText.Trim();
            }
            return "";
        }

        /// <summary>
        /// Reads only the first line of lotes\CNPJ.protocolo, with no .xml suffix, which is the
        /// whole document when the stored XML itself contains no line break. Any read failure
        /// returns a code 99 message naming the key.
        /// </summary>
        private string LeArquivoConsulta(string cnpj, string protocolo)
        {
            string chave = cnpj + "." + protocolo;
            string xml = "";
            try
            {
                StreamReader sr = new StreamReader(@"lotes\" + chave);
                xml = sr.ReadLine();
                sr.Close();
                return xml;
            }
            catch
            {
                return "<ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + chave + " não encontrado na pasta lotes!</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno>";
            }

        }
    }
}
