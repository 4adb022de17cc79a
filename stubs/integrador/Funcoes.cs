// Substituto (stand-in) da biblioteca Funcoes do integrador NFS-e: log, mensagens padrão,
// leitura da configuração (integrador_nfse.xml), assinatura XML-DSig e validação por esquema.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Schema;
using nfsetipos;

namespace Funcoes
{
    public static class Log
    {
        // Acrescenta a linha, com data e hora, ao integrador_nfse.log da pasta de trabalho
        public static void WriteLine(string linha)
        {
            File.AppendAllText("integrador_nfse.log", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + linha + Environment.NewLine);
        }
    }

    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListaMensagemRetorno xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><MensagemRetorno>" +
                   "<Codigo>E999</Codigo><Mensagem>Operação " + operacao + " não disponibilizada por este provedor.</Mensagem>" +
                   "<Correcao>Utilize as operações oferecidas pelo provedor.</Correcao></MensagemRetorno></ListaMensagemRetorno>";
        }
    }

    public static class FunGenericas
    {
        // Chave do configurador (elemento "chave") da entrada do CNPJ do lote em integrador_nfse.xml
        public static string BuscaChaveConfigurador(BeltaroEnviarLoteRpsEnvio envio)
        {
            if (!File.Exists("integrador_nfse.xml"))
                return "";
            XmlDocument doc = new XmlDocument();
            doc.Load("integrador_nfse.xml");
            foreach (XmlNode entrada in doc.DocumentElement.ChildNodes)
            {
                if (entrada.FirstChild != null && entrada.FirstChild.InnerText == envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item && entrada["chave"] != null)
                    return entrada["chave"].InnerText;
            }
            return "";
        }
    }

    public static class AssinadorXml
    {
        // Assina (XML-DSig, RSA-SHA1) cada elemento "tag", referenciado pelo atributo "atributoId";
        // a Signature fica logo após o elemento assinado (tagPai null, único uso do plugin).
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagPai, ref XmlDocument doc)
        {
            foreach (XmlElement elemento in doc.GetElementsByTagName(tag, "*"))
            {
                SignedXml assinatura = new SignedXml(doc);
                assinatura.SigningKey = certificado.PrivateKey;
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                Reference referencia = new Reference("#" + elemento.GetAttribute(atributoId));
                referencia.DigestMethod = SignedXml.XmlDsigSHA1Url;
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.KeyInfo = keyInfo;
                assinatura.ComputeSignature();
                elemento.ParentNode.InsertAfter(doc.ImportNode(assinatura.GetXml(), true), elemento);
            }
        }
    }

    public static class ValidadorXml
    {
        // Valida pelo esquema arquivoXsd da pasta da aplicação; lança exceção com cada erro
        public static void ValidaXML(string ns, string arquivoXsd, XmlDocument doc)
        {
            string erros = "";
            doc.Schemas = new XmlSchemaSet();
            doc.Schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivoXsd));
            doc.Validate((sender, e) => erros += e.Message + Environment.NewLine);
            if (erros != "")
                throw new XmlSchemaValidationException("XML inválido pelo esquema " + arquivoXsd + ":" + Environment.NewLine + erros);
        }
    }
}
