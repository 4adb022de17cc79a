// Mensagens ABRASF 2.02 do provedor Nota Inteligente, no formato gerado pelo xsd.exe,
// apenas com os membros que o plugin usa.
using System;
using System.Xml.Serialization;

namespace nfse_notainteligente
{
    // Pedidos (serializados pelo plugin)
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsEnvio
    {
        /// <summary>
        /// XmlSerializer writes fields in the order they are declared, so moving a field in any
        /// class here changes the element order in the XML it produces.
        /// </summary>
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsSincronoEnvio
    {
        /// <summary>
        /// Holds the same content as EnviarLoteRpsEnvio; only the root element name, taken from the
        /// class name, differs.
        /// </summary>
        public tcLoteRps LoteRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Written exactly as set; nothing here ties it to ListaRps.Length, so whoever fills the
        /// lot must set both, for example QuantidadeRps 3 for three Rps entries.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Produces a ListaRps wrapper holding one Rps element per array entry; a null array writes
        /// no ListaRps element.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        /// <summary>
        /// Id and versao are written as attributes of the element, not as child elements, and a
        /// null string leaves the attribute out.
        /// </summary>
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string versao;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// The date data type writes only the date part and drops the time of day held by the
        /// DateTime.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador TomadorServico;
        /// <summary>
        /// A null Intermediario is left out; a non-null one has no members, so it is written as an
        /// empty element.
        /// </summary>
        public tcDadosIntermediario Intermediario;
        public sbyte RegimeEspecialTributacao;
        /// <summary>
        /// Follows the XmlSerializer Specified pattern: RegimeEspecialTributacao is written only
        /// when this flag is true, and on reading the flag is set true when the element is present.
        /// If the flag stays false, the value is left out even when it is nonzero.
        /// </summary>
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        /// <summary>
        /// Value fields that have no Specified flag are always written, so an unset
        /// OptanteSimplesNacional or IncentivoFiscal goes out as 0.
        /// </summary>
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosIntermediario
    {
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        /// <summary>
        /// Null when the RPS replaces no other, and then no RpsSubstituido element is written.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        /// <summary>
        /// CodigoCnae is written only when this flag is true, so set the flag together with the
        /// value.
        /// </summary>
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        /// <summary>
        /// Has no flag and is always written. MunicipioIncidencia below, by contrast, also needs
        /// MunicipioIncidenciaSpecified to be true.
        /// </summary>
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// Decimals are written with the invariant culture and keep their scale, so 1500.5m goes
        /// out as 1500.5 and 1500.50m as 1500.50. ValorServicos has no flag and is always written.
        /// </summary>
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        /// <summary>
        /// Every optional amount below follows the same pairing; for example, setting ValorIss to
        /// 75 without setting ValorIssSpecified to true leaves ValorIss out.
        /// </summary>
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcCpfCnpj
    {
        /// <summary>
        /// One string holds the document number, and ItemElementName decides whether it is written
        /// as Cnpj or Cpf. On reading, the element name found sets ItemElementName.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// Defaults to Cnpj, the first enum member, so a CPF number must set this to Cpf or it is
        /// written under the Cnpj tag.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Serves only to name the choice elements of tcCpfCnpj, so its member names must match the
    /// XmlElement names there. IncludeInSchema false keeps it out of generated schemas.
    /// </summary>
    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcContato
    {
        public string Telefone;
        public string Email;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        /// <summary>
        /// Unlike the service's CodigoMunicipio, the address one is optional and is written only
        /// when CodigoMunicipioSpecified is true.
        /// </summary>
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        public string CodigoPais;
        public string Cep;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        /// <summary>
        /// A null Protocolo writes no Protocolo element.
        /// </summary>
        public string Protocolo;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public tcIdentificacaoRps IdentificacaoRps;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        /// <summary>
        /// Has no flag and is always written, as 0 if never set.
        /// </summary>
        public int Pagina;
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class ConsultarNfseFaixaEnvioFaixa
    {
        /// <summary>
        /// The range bounds are strings, so they are sent exactly as given, with no numeric
        /// formatting.
        /// </summary>
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        /// <summary>
        /// Written only when CodigoCancelamentoSpecified is true.
        /// </summary>
        public sbyte CodigoCancelamento;
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Has no flag and is always written.
        /// </summary>
        public int CodigoMunicipio;
    }

    // Respostas (somente os membros lidos pelo plugin)
    public partial class EnviarLoteRpsResposta { }
    public partial class EnviarLoteRpsSincronoResposta { }
    public partial class ConsultarNfseRpsResposta { }
    public partial class ListaMensagemRetorno { }
    public partial class tcMensagemRetorno { }

    public partial class ConsultarLoteRpsResposta
    {
        public sbyte Situacao;
        /// <summary>
        /// Typed as object, so code reading it has to test its runtime type before use.
        /// </summary>
        public object Item;
    }

    public partial class ListaMensagemRetornoLote
    {
        /// <summary>
        /// Null or empty when there are no messages, so check it before iterating.
        /// </summary>
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    public partial class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    public partial class ConsultarLoteRpsRespostaListaNfse
    {
        /// <summary>
        /// May be null, so check it before iterating.
        /// </summary>
        public tcCompNfse[] CompNfse;
    }

    public partial class ConsultarNfseFaixaRespostaListaNfse
    {
        public tcCompNfse[] CompNfse;
    }

    public partial class ConsultarNfseFaixaResposta
    {
        /// <summary>
        /// Also typed as object, so it needs the same runtime type test.
        /// </summary>
        public object Item;
    }

    public partial class tcCompNfse
    {
        public tcNfse Nfse;
    }

    public partial class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    public partial class tcInfNfse
    {
        public string Id;
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        /// <summary>
        /// ValorCredito is 0 whenever it is not set, so this flag is what tells a real zero apart
        /// from a missing value.
        /// </summary>
        public bool ValorCreditoSpecified;
        public tcDadosPrestador PrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }

    public partial class tcValoresNfse
    {
        public decimal BaseCalculo;
        /// <summary>
        /// Each amount in this class except ValorLiquidoNfse has a flag like this, which tells a
        /// real zero apart from a missing value.
        /// </summary>
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        public bool AliquotaSpecified;
        public decimal ValorIss;
        public bool ValorIssSpecified;
        /// <summary>
        /// Has no flag, so it reads as 0 when absent.
        /// </summary>
        public decimal ValorLiquidoNfse;
    }

    public partial class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public partial class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    public partial class CancelarNfseResposta
    {
        /// <summary>
        /// Typed as object, so code reading it has to test its runtime type, for example against
        /// tcRetCancelamento, before use.
        /// </summary>
        public object Item;
    }

    public partial class tcRetCancelamento
    {
        public tcCancelamentoNfse NfseCancelamento;
    }

    public partial class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
    }

    public partial class tcConfirmacaoCancelamento
    {
        /// <summary>
        /// Holds the same request type that CancelarNfseEnvio sends, so the confirmation can be
        /// matched against the original request.
        /// </summary>
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }
}
