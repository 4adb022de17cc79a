/*
 * Runs the Nota Inteligente plugin end to end through its IPluginSolucao interface against a
 * ServidorNotaInteligente listening on a free loopback port. Each test gets a new temporary
 * working folder that holds a lotes subfolder and an integrador_nfse.xml entry for the test CNPJ.
 * The process current directory is switched to that folder, because Funcoes.Log and the lotes
 * files the tests check use relative paths. Requests are written as XML, read into the nfsetipos
 * envelopes with XmlSerializer, and passed to the plugin, and the tests then read the plugin's
 * response string by element name. A new server instance per test is why every test can expect
 * protocol and NFS-e number 1.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using servidor_notainteligente;
using Xunit;

// A pasta de trabalho é do processo: os testes rodam um de cada vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginNotaInteligenteTests : IDisposable
{
    /// <summary>
    /// The same CNPJ goes into the lot header, every Prestador fragment and the configuration
    /// entry, and it starts the lotes file names checked in the lot query test.
    /// </summary>
    private const string Cnpj = "11222333000181";
    /// <summary>
    /// The tests call the plugin only through the interface, apart from the static
    /// retornaNumeroNfse.
    /// </summary>
    private readonly IPluginSolucao plugin = new plugins.plugin_notainteligente();
    /// <summary>
    /// Dispose restores this directory before it deletes the temporary folder, so that folder is no
    /// longer the working directory when it is removed.
    /// </summary>
    private readonly string pastaAnterior = Directory.GetCurrentDirectory();
    /// <summary>
    /// The Guid makes each test's folder unique, so a folder left over from an earlier run never
    /// collides with a new one.
    /// </summary>
    private readonly string pasta = Path.Combine(Path.GetTempPath(), "plugin_notainteligente_" + Guid.NewGuid().ToString("N"));
    private readonly ServidorNotaInteligente servidor;
    private readonly string url;

    // Pasta de trabalho como o integrador a mantém (lotes, integrador_nfse.xml) e o
    // servidor substituto numa porta local livre
    public PluginNotaInteligenteTests()
    {
        // The lotes folder is created up front because the lot query test expects files to be
        // written into it.
        Directory.CreateDirectory(Path.Combine(pasta, "lotes"));
        File.WriteAllText(Path.Combine(pasta, "integrador_nfse.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuracoes><configuracao><cnpj>" + Cnpj +
            "</cnpj><numeroNotaPrefeitura>n</numeroNotaPrefeitura></configuracao></configuracoes>");
        // From this point on, integrador_nfse.log, integrador_nfse.xml and lotes resolve inside
        // pasta for the whole process.
        Directory.SetCurrentDirectory(pasta);
        // Binding to port 0 lets the operating system choose a free port. The listener is stopped
        // at once so that HttpListener can take that port.
        TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        // The server prefix is the root, so HttpListener also serves the /api/action path that the
        // plugin is given.
        url = "http://127.0.0.1:" + porta + "/api/action";
        servidor = new ServidorNotaInteligente("http://127.0.0.1:" + porta + "/");
        servidor.Inicia();
    }

    public void Dispose()
    {
        // The server is stopped first, then the directory is restored, and only then is the folder
        // deleted recursively with the log, the config and the lotes files.
        servidor.Para();
        Directory.SetCurrentDirectory(pastaAnterior);
        Directory.Delete(pasta, true);
    }

    // Frente HTTPS do servidor substituto, como a do provedor: somente TLS 1.2, sem pedir certificado
    // do cliente; decifra uma conexão e a repassa à porta HTTP do servidor
    private string UrlHttps()
    {
        // The same teste.pfx is the TLS server certificate here and the signing certificate in the
        // signing test.
        X509Certificate2 certificado = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "teste.pfx"), "1234");
        // This callback is process-wide and is never reset, so every later HTTPS request in the
        // process accepts any server certificate.
        ServicePointManager.ServerCertificateValidationCallback = (s, c, cadeia, erros) => true; // certificado de teste, autoassinado
        TcpListener frente = new TcpListener(IPAddress.Loopback, 0);
        frente.Start();
        // The task serves exactly one connection: it stops the front after the first accept. Each
        // UrlHttps address is therefore good for one plugin call, which is why the second cancel
        // request uses url.
        Task.Run(() =>
        {
            TcpClient cliente = frente.AcceptTcpClient();
            frente.Stop();
            SslStream tls = new SslStream(cliente.GetStream());
            // No client certificate is required, only TLS 1.2 is offered, and revocation is not
            // checked, so a client offering only older protocols fails the handshake.
            tls.AuthenticateAsServer(certificado, false, SslProtocols.Tls12, false);
            NetworkStream http = new TcpClient("127.0.0.1", new Uri(url).Port).GetStream();
            // Bytes are relayed in both directions, with the client-to-server copy on its own
            // task, so request and response flow at the same time.
            Task.Run(() => tls.CopyTo(http));
            http.CopyTo(tls);
        });
        // The front is already listening when the address is returned, so the plugin's connection
        // is queued even if the task has not yet reached AcceptTcpClient.
        return "https://127.0.0.1:" + ((IPEndPoint)frente.LocalEndpoint).Port + "/api/action";
    }

    private static T Le<T>(string xml)
    {
        // XmlSerializer expects the root element to be named after T, which is why every request
        // string starts with the envelope class name.
        return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
    }

    private static string Prestador()
    {
        return "<Prestador><CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></Prestador>";
    }

    // Lote com os RPS 10 e 11, série A
    private static BeltaroEnviarLoteRpsEnvio Lote(string discriminacao = "Consultoria")
    {
        string lista = "";
        // The Id attributes on the two Rps elements and on LoteRps are the references AssinaXML
        // signs, giving the three signatures counted in the signing test. QuantidadeRps 2 matches
        // the two RPS, which the server checks.
        foreach (string numero in new[] { "10", "11" })
            lista += "<Rps><InfDeclaracaoPrestacaoServico><Rps Id=\"rps" + numero + "\"><IdentificacaoRps><Numero>" + numero + "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
                     "<DataEmissao>2026-12-10</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-10</Competencia><Servico><Valores><ValorServicos>100.00</ValorServicos></Valores>" +
                     "<IssRetido>2</IssRetido><ItemListaServico>01.01</ItemListaServico><Discriminacao>" + discriminacao + "</Discriminacao><CodigoMunicipio>3106200</CodigoMunicipio>" +
                     "<ExigibilidadeISS>1</ExigibilidadeISS></Servico>" + Prestador() + "<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal>" +
                     "</InfDeclaracaoPrestacaoServico></Rps>";
        return Le<BeltaroEnviarLoteRpsEnvio>("<BeltaroEnviarLoteRpsEnvio><EnviarLoteRpsEnvio><LoteRps Id=\"lote1\"><NumeroLote>1</NumeroLote><CpfCnpj><Cnpj>" + Cnpj +
            "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><QuantidadeRps>2</QuantidadeRps><ListaRps>" + lista + "</ListaRps></LoteRps></EnviarLoteRpsEnvio></BeltaroEnviarLoteRpsEnvio>");
    }

    /// <summary>
    /// Most tests pass no certificate; only the signing test supplies one.
    /// </summary>
    private string Envia(BeltaroEnviarLoteRpsEnvio lote, X509Certificate2 certificado = null)
    {
        string resposta = "";
        plugin.BeltaroEnviarLoteRps(lote, url, certificado, ref resposta);
        return resposta;
    }

    /// <summary>
    /// endereco lets a query go through UrlHttps instead of the plain HTTP address.
    /// </summary>
    private string ConsultaLote(string protocolo, string endereco = null)
    {
        string resposta = "";
        plugin.BeltaroConsultarLoteRps(Le<BeltaroConsultarLoteRpsEnvio>("<BeltaroConsultarLoteRpsEnvio><ConsultarLoteRpsEnvio>" + Prestador() +
            "<Protocolo>" + protocolo + "</Protocolo></ConsultarLoteRpsEnvio></BeltaroConsultarLoteRpsEnvio>"), endereco ?? url, null, ref resposta);
        return resposta;
    }

    private static string Valor(string xml, string elemento)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        XmlNodeList nos = doc.GetElementsByTagName(elemento);
        // It returns null when the element is absent, which the tests use to assert that Protocolo
        // or RetCancelamento is missing. It throws if the response is not XML.
        return nos.Count > 0 ? nos[0].InnerText : null;
    }

    [Fact]
    public void VersaoERetornaURLsDevolvemOsValoresDoPlugin()
    {
        string versao = "", producao = "", homologacao = "";
        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);
        Assert.Equal("3", versao);
        Assert.Equal("https://CIDADE-UF.notainteligente.com/api/action", producao);
        Assert.Equal("https://treino-CIDADE-UF.notainteligente.com/api/action", homologacao);
    }

    [Fact]
    public void EnviarLoteRpsSincronoNaoEOferecido()
    {
        string resposta = "";
        // The plugin must answer with parseable XML whose Mensagem names the operation it does not
        // offer.
        plugin.BeltaroEnviarLoteRpsSincrono(Lote(), url, null, 3, 1, ref resposta);
        Assert.Contains("EnviarLoteRpsSincrono", Valor(resposta, "Mensagem"));
    }

    [Fact]
    public void LoteForaDoEsquemaERecusadoAntesDoEnvio()
    {
        // An empty Discriminacao must fail schema validation with a message naming the element.
        // ThrowsAny also accepts derived exception types.
        Exception erro = Assert.ThrowsAny<Exception>(() => Envia(Lote(discriminacao: "")));
        Assert.Contains("Discriminacao", erro.Message);
        // nada chegou ao servidor: o mesmo lote, válido, ainda é aceito com o primeiro protocolo
        Assert.Equal("1", Valor(Envia(Lote()), "Protocolo"));
    }

    [Fact]
    public void RetornaNumeroNfseTiraOAnoDosNumerosLongos()
    {
        // For the long 15-digit number the test expects the leading four digits and the zero
        // padding to be removed, leaving 123. A short number comes back unchanged.
        Assert.Equal("123", plugins.plugin_notainteligente.retornaNumeroNfse("202600000000123"));
        Assert.Equal("123", plugins.plugin_notainteligente.retornaNumeroNfse("123"));
    }

    [Fact]
    public void EnviarLoteRpsDevolveProtocoloERecusaOReenvio()
    {
        // por HTTPS sem certificado do cliente
        string resposta = "";
        plugin.BeltaroEnviarLoteRps(Lote(), UrlHttps(), null, ref resposta);
        Assert.Equal("1", Valor(resposta, "Protocolo"));
        // The resend goes over plain HTTP to the same server. The server keys RPS by CNPJ, number
        // and series across all lots, so it answers E10 with no Protocolo.
        string reenvio = Envia(Lote());
        Assert.Null(Valor(reenvio, "Protocolo"));
        Assert.Equal("E10", Valor(reenvio, "Codigo"));
    }

    [Fact]
    public void EnviarLoteRpsComCertificadoAssinaOsRpsEOLote()
    {
        X509Certificate2 certificado = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "teste.pfx"), "1234");
        Assert.Equal("1", Valor(Envia(Lote(), certificado), "Protocolo"));
        string log = File.ReadAllText("integrador_nfse.log");
        // Only the text from the first "ENVIO assinado" up to the next "SOAP:" is searched. This
        // avoids counting signatures anywhere else in the log.
        string assinado = log.Substring(log.IndexOf("ENVIO assinado"));
        // Three signatures means one for each of the two RPS plus one for the lot.
        Assert.Equal(3, Regex.Matches(assinado.Substring(0, assinado.IndexOf("SOAP:")), "<SignatureValue>").Count);
    }

    [Fact]
    public void ConsultarLoteRpsDevolveANfseEGravaOsArquivosLotes()
    {
        Envia(Lote());
        string resposta = ConsultaLote("1", UrlHttps()); // por HTTPS sem certificado do cliente
        Assert.Equal("4", Valor(resposta, "Situacao"));
        // The server numbers NFS-e per CNPJ starting from 1, and its verification code is nine
        // uppercase hex characters taken from a Guid.
        Assert.Equal("1", Valor(resposta, "Numero"));
        Assert.Matches("^[0-9A-F]{9}$", Valor(resposta, "CodigoVerificacao"));
        Assert.Contains("<IdentificacaoRps><Numero>10</Numero><Serie>A</Serie>", resposta);
        // Both file names are asserted, one with the CNPJ and 1 and one with the CNPJ, RPS number
        // and series.
        Assert.True(File.Exists(Path.Combine("lotes", Cnpj + ".1.xml")));
        Assert.True(File.Exists(Path.Combine("lotes", Cnpj + ".10.A.xml")));

        string desconhecido = ConsultaLote("99");
        // The server answers an unknown protocol only with E86, so Situacao 3 in this response is
        // expected to come from the plugin.
        Assert.Equal("3", Valor(desconhecido, "Situacao"));
        Assert.Equal("E86", Valor(desconhecido, "Codigo"));
    }

    [Fact]
    public void ConsultarNfseRpsEConsultarNfseRespondemPelosArquivosLotes()
    {
        Envia(Lote());
        // Whitespace between tags is removed so the CompNfse fragment can be compared by text with
        // the responses of the other two queries.
        string compNfse = Regex.Replace(Regex.Match(ConsultaLote("1"), "<CompNfse>.*</CompNfse>").Value, @">\s+<", "><");
        Func<string, string> porRps = numero =>
        {
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(Le<BeltaroConsultarNfseRpsEnvio>("<BeltaroConsultarNfseRpsEnvio><ConsultarNfseRpsEnvio>" + Prestador() + "<IdentificacaoRps><Numero>" + numero +
                "</Numero><Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps></ConsultarNfseRpsEnvio></BeltaroConsultarNfseRpsEnvio>"), url, null, ref resposta);
            return resposta;
        };
        Func<string, string> porNumero = numero =>
        {
            string resposta = "";
            plugin.BeltaroConsultarNfse(Le<BeltaroConsultarNfseEnvio>("<BeltaroConsultarNfseEnvio><ConsultarNfseFaixaEnvio>" + Prestador() + "<Faixa><NumeroNfseInicial>" + numero +
                "</NumeroNfseInicial><NumeroNfseFinal>" + numero + "</NumeroNfseFinal></Faixa><Pagina>1</Pagina></ConsultarNfseFaixaEnvio></BeltaroConsultarNfseEnvio>"), url, null, ref resposta);
            return resposta;
        };
        // The server answers any operation other than its three with E999. Finding the same
        // CompNfse here shows these queries are expected to be answered from the lotes files.
        Assert.Contains(compNfse, porRps("10"));
        Assert.Contains("<ListaNfse>" + compNfse + "</ListaNfse>", porNumero("1"));
        // An unknown RPS 999 or NFS-e 999 is expected to give code 99 in both queries.
        Assert.Equal("99", Valor(porRps("999"), "Codigo"));
        Assert.Equal("99", Valor(porNumero("999"), "Codigo"));
    }

    [Fact]
    public void CancelarNfseConfirmaUmaVezERecusaOSegundoPedido()
    {
        Envia(Lote());
        BeltaroCancelarNfseEnvio pedido = Le<BeltaroCancelarNfseEnvio>("<BeltaroCancelarNfseEnvio><CancelarNfseEnvio><Pedido><InfPedidoCancelamento Id=\"canc1\"><IdentificacaoNfse><Numero>1</Numero>" +
            "<CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3106200</CodigoMunicipio></IdentificacaoNfse>" +
            "<CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio></BeltaroCancelarNfseEnvio>");
        string resposta = "", segunda = "";
        plugin.BeltaroCancelarNfse(pedido, UrlHttps(), null, ref resposta); // por HTTPS sem certificado do cliente
        // The server has already marked NFS-e 1 as cancelled, so this second request must get E79
        // and no RetCancelamento.
        plugin.BeltaroCancelarNfse(pedido, url, null, ref segunda);
        Assert.Equal("1", Valor(resposta, "Numero"));
        // The confirmation echoes the cancel request, so Numero and Cnpj come from the request
        // itself.
        Assert.Equal(Cnpj, Valor(resposta, "Cnpj"));
        Assert.NotNull(Valor(resposta, "DataHora"));
        Assert.Null(Valor(segunda, "RetCancelamento"));
        Assert.Equal("E79", Valor(segunda, "Codigo"));
    }
}
