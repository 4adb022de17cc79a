// Substituto (stand-in) da biblioteca nfsetipos do integrador NFS-e: os envelopes de pedido
// (Beltaro...Envio) e os tipos ABRASF que o plugin usa, lidos de arquivo com XmlSerializer.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    // Envelopes de pedido do integrador
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        [XmlArrayItem("ComplementoServico")]
        public tcComplementoServico[] ComplementoServicos;
    }
    public class BeltaroConsultarLoteRpsEnvio { public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio; }
    public class BeltaroConsultarNfseRpsEnvio { public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio; }
    public class BeltaroConsultarNfseEnvio { public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio; }
    public class BeltaroCancelarNfseEnvio { public CancelarNfseEnvio CancelarNfseEnvio; }

    public class tcComplementoServico { public tcDadosServico Servico; }

    // Pedidos ABRASF
    public class EnviarLoteRpsEnvio { public tcLoteRps LoteRps; }
    public class tcLoteRps
    {
        [XmlAttribute] public string Id;
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }
    public class tcDeclaracaoPrestacaoServico { public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico; }
    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        [XmlElement(DataType = "date")] public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcDadosIntermediario Intermediario;
        public tcDadosConstrucaoCivil ConstrucaoCivil;
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore] public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
    }
    public class tcDadosIntermediario { }
    public class tcDadosConstrucaoCivil { }
    public class tcInfRps
    {
        [XmlAttribute] public string Id;
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")] public DateTime DataEmissao;
        public sbyte Status;
        public tcIdentificacaoRps RpsSubstituido;
    }
    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        [XmlIgnore] public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore] public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore] public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }
    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore] public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore] public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore] public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore] public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore] public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore] public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore] public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore] public bool ValorIssSpecified;
        public decimal Aliquota;
        [XmlIgnore] public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore] public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore] public bool DescontoCondicionadoSpecified;
    }
    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }
    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore] public ItemChoiceType ItemElementName;
    }
    public enum ItemChoiceType { Cnpj, Cpf }
    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }
    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }
    public class tcContato
    {
        public string Telefone;
        public string Email;
    }
    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        [XmlIgnore] public bool CodigoMunicipioSpecified;
        public string Uf;
        public short CodigoPais;
        [XmlIgnore] public bool CodigoPaisSpecified;
        public string Cep;
    }
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public tcIdentificacaoRps IdentificacaoRps;
    }
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public int Pagina;
    }
    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }
    public class CancelarNfseEnvio { public tcPedidoCancelamento Pedido; }
    public class tcPedidoCancelamento { public tcInfPedidoCancelamento InfPedidoCancelamento; }
    public class tcInfPedidoCancelamento
    {
        [XmlAttribute] public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
        [XmlIgnore] public bool CodigoCancelamentoSpecified;
    }
    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    // Respostas ABRASF
    public class EnviarLoteRpsResposta { }
    public class ConsultarNfseRpsResposta { }
    public class ListaMensagemRetorno { }
    public class ConsultarLoteRpsResposta
    {
        public sbyte Situacao;
        public object Item;
    }
    public class ListaMensagemRetornoLote { public tcMensagemRetornoLote[] MensagemRetorno; }
    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }
    public class ConsultarLoteRpsRespostaListaNfse { public tcCompNfse[] CompNfse; }
    public class ConsultarNfseFaixaRespostaListaNfse { public tcCompNfse[] CompNfse; }
    public class ConsultarNfseFaixaResposta { public object Item; }
    public class tcCompNfse { public tcNfse Nfse; }
    public class tcNfse
    {
        public string versao;
        public tcInfNfse InfNfse;
    }
    public class tcInfNfse
    {
        public string Id;
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public string NfseSubstituida;
        public string OutrasInformacoes;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        public bool ValorCreditoSpecified;
        public tcEndereco EnderecoPrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }
    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        public bool AliquotaSpecified;
        public decimal ValorIss;
        public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }
    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }
    public class CancelarNfseResposta { public object Item; }
    public class RetCancelamento { public tcCancelamentoNfse[] NfseCancelamento; }
    public class tcCancelamentoNfse
    {
        public string versao;
        public tcConfirmacaoCancelamento Confirmacao;
    }
    public class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }
}
