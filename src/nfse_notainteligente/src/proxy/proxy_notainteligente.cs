// Proxy do web service do provedor Nota Inteligente. O plugin só define Url e
// ClientCertificates; o envio é feito pelo método Transmite do próprio plugin.
using System.Web.Services;
using System.Web.Services.Protocols;

namespace proxy_notainteligente
{
    [WebServiceBinding(Name = "NfseWSServiceSoapBinding", Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public partial class NfseWSService : SoapHttpClientProtocol
    {
    }
}
