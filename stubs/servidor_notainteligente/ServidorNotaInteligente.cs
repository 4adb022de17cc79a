// Substituto (stand-in) do web service SOAP do provedor Nota Inteligente, para rodar o plugin
// sem o provedor real: recebe lotes de RPS, emite as NFS-e, consulta lotes e cancela NFS-e,
// com o estado em memória. Escuta somente no endereço local dado na linha de comando.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace servidor_notainteligente
{
    public class ServidorNotaInteligente
    {
        private class Nfse
        {
            public string Cnpj, Numero, CodigoVerificacao, DataEmissao, Declaracao;
            public bool Cancelada;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, List<Nfse>> lotes = new Dictionary<string, List<Nfse>>();
        private readonly HashSet<string> rpsRecebidos = new HashSet<string>();
        private readonly Dictionary<string, int> ultimaNfse = new Dictionary<string, int>();
        private int ultimoProtocolo = 0;

        public static void Main(string[] args)
        {
            string prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            new ServidorNotaInteligente(prefixo).Inicia();
            Console.WriteLine("Servidor Nota Inteligente (substituto) atendendo em " + prefixo + " - Ctrl+C encerra");
            Thread.Sleep(Timeout.Infinite);
        }

        public ServidorNotaInteligente(string prefixo)
        {
            listener.Prefixes.Add(prefixo);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // servidor parado
                }
                string soap = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>" +
                    Processa(soap) + "</soapenv:Body></soapenv:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        // Envelope: Envelope/Body/OPERACAO/Body com a mensagem ABRASF em CDATA
        private string Processa(string soap)
        {
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.LoadXml(soap);
                XmlNode operacao = envelope.DocumentElement.FirstChild.FirstChild;
                XmlDocument mensagem = new XmlDocument();
                mensagem.LoadXml(operacao.FirstChild.InnerText.Trim());
                switch (operacao.LocalName)
                {
                    case "RecepcionarLoteRps": return RecepcionarLoteRps(mensagem);
                    case "ConsultarLoteRps": return ConsultarLoteRps(mensagem);
                    case "CancelarNfse": return CancelarNfse(mensagem);
                    default: return ListaMensagem(Mensagem("E999", "Operação " + operacao.LocalName + " não disponível.", "Use RecepcionarLoteRps, ConsultarLoteRps ou CancelarNfse."));
                }
            }
            catch (Exception ex)
            {
                return ListaMensagem(Mensagem("E160", "Mensagem em desacordo: " + ex.Message, "Verifique a mensagem enviada."));
            }
        }

        private string RecepcionarLoteRps(XmlDocument mensagem)
        {
            XmlNodeList rps = mensagem.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
            string erros = "";
            if (int.Parse(Texto(mensagem, "QuantidadeRps")) != rps.Count)
                erros += Mensagem("E69", "QuantidadeRps difere da quantidade de RPS enviados (" + rps.Count + ").", "Informe em QuantidadeRps o número de RPS do lote.");
            List<string> chaves = new List<string>();
            foreach (XmlElement inf in rps)
            {
                XmlElement identificacao = inf["Rps"]["IdentificacaoRps"];
                string chave = inf["Prestador"]["CpfCnpj"].FirstChild.InnerText + "." + identificacao["Numero"].InnerText + "." + identificacao["Serie"].InnerText;
                if (rpsRecebidos.Contains(chave) || chaves.Contains(chave))
                    erros += Mensagem("E10", "RPS " + chave + " já informado.", "Envie somente RPS ainda não recebidos.");
                chaves.Add(chave);
            }
            if (erros != "")
                return ListaMensagem(erros);

            string protocolo = (++ultimoProtocolo).ToString();
            string agora = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            List<Nfse> notas = new List<Nfse>();
            foreach (XmlElement inf in rps)
            {
                string cnpj = inf["Prestador"]["CpfCnpj"].FirstChild.InnerText;
                int numero;
                ultimaNfse.TryGetValue(cnpj, out numero);
                ultimaNfse[cnpj] = ++numero;
                notas.Add(new Nfse
                {
                    Cnpj = cnpj,
                    Numero = numero.ToString(),
                    CodigoVerificacao = Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper(),
                    DataEmissao = agora,
                    Declaracao = inf.OuterXml
                });
            }
            lotes[protocolo] = notas;
            rpsRecebidos.UnionWith(chaves);
            return "<EnviarLoteRpsResposta><NumeroLote>" + SecurityElement.Escape(Texto(mensagem, "NumeroLote")) + "</NumeroLote><DataRecebimento>" + agora +
                   "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></EnviarLoteRpsResposta>";
        }

        private string ConsultarLoteRps(XmlDocument mensagem)
        {
            List<Nfse> notas;
            if (!lotes.TryGetValue(Texto(mensagem, "Protocolo"), out notas))
                return ListaMensagem(Mensagem("E86", "Protocolo " + Texto(mensagem, "Protocolo") + " inexistente.", "Informe um protocolo recebido no envio do lote."));
            string lista = "";
            foreach (Nfse nota in notas)
                lista += "<CompNfse><Nfse><InfNfse><Numero>" + nota.Numero + "</Numero><CodigoVerificacao>" + nota.CodigoVerificacao +
                         "</CodigoVerificacao><DataEmissao>" + nota.DataEmissao + "</DataEmissao><DeclaracaoPrestacaoServico>" + nota.Declaracao +
                         "</DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";
            return "<ConsultarLoteRpsResposta><Situacao>4</Situacao><ListaNfse>" + lista + "</ListaNfse></ConsultarLoteRpsResposta>";
        }

        private string CancelarNfse(XmlDocument mensagem)
        {
            XmlElement pedido = (XmlElement)mensagem.GetElementsByTagName("InfPedidoCancelamento")[0];
            string numero = pedido["IdentificacaoNfse"]["Numero"].InnerText;
            string cnpj = pedido["IdentificacaoNfse"]["CpfCnpj"].FirstChild.InnerText;
            Nfse nota = null;
            foreach (List<Nfse> notas in lotes.Values)
                nota = notas.Find(n => n.Cnpj == cnpj && n.Numero == numero) ?? nota;
            if (nota == null)
                return ListaMensagem(Mensagem("E78", "NFS-e " + numero + " inexistente para o prestador.", "Informe uma NFS-e emitida para o prestador."));
            if (nota.Cancelada)
                return ListaMensagem(Mensagem("E79", "NFS-e " + numero + " já está cancelada.", "Informe uma NFS-e não cancelada."));
            nota.Cancelada = true;
            return "<CancelarNfseResposta><RetCancelamento><NfseCancelamento><Confirmacao><Pedido>" + pedido.OuterXml + "</Pedido><DataHora>" +
                   DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
        }

        private static string Texto(XmlDocument mensagem, string elemento)
        {
            return mensagem.GetElementsByTagName(elemento)[0].InnerText;
        }

        private static string Mensagem(string codigo, string mensagem, string correcao)
        {
            return "<MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" + SecurityElement.Escape(mensagem) + "</Mensagem><Correcao>" + correcao + "</Correcao></MensagemRetorno>";
        }

        private static string ListaMensagem(string mensagens)
        {
            return "<ListaMensagemRetorno>" + mensagens + "</ListaMensagemRetorno>";
        }
    }
}
