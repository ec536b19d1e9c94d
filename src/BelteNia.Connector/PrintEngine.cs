/*
 * Prints receipts by sending raw ESC/POS bytes over a new TCP connection to the configured printer
 * host and port.
 */
using System.Net.Sockets; using System.Text;
namespace BelteNia.Connector;
public sealed class PrintEngine{
    public void Print(PrintJob job,AppSettings settings)=>Send(settings,["PEDIDO #"+job.Payload.OrderNumber,..job.Payload.Lines]);
    public void PrintTest(AppSettings settings)=>Send(settings,["TESTE DE IMPRESSÃO",settings.CompanyName??"",DateTime.Now+""]);
    /// <summary>
    /// The text is reset by ESC @, encoded as Windows-1252, followed by four line feeds and ended
    /// by a GS V cut.
    /// </summary>
    private static void Send(AppSettings settings,List<string> lines){byte[] data=[0x1B,0x40,0x1B,0x74,16,..Encoding.GetEncoding(1252).GetBytes(string.Join("\n",lines)+"\n\n\n\n"),0x1D,0x56,1]; using var client=new TcpClient(settings.PrinterHost,settings.PrinterPort); client.GetStream().Write(data,0,data.Length);}
}
