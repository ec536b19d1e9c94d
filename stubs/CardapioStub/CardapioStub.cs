// Stand-in for the Cardápio+ backend (printer-connector function) and the network receipt printer, on 127.0.0.1.
using System.Net; using System.Net.Sockets; using System.Text; using System.Text.Json; using System.Text.RegularExpressions;
namespace BelteNia.Connector;
public sealed class CardapioStub:IDisposable{
    public readonly string Code=new Random().Next(1<<24).ToString("X6"); public readonly Dictionary<string,string> State=[]; public readonly List<string> Printed=[];
    private readonly List<(string Id,int Number,string[] Lines)> _jobs=[]; private readonly HashSet<string> _tokens=[]; private readonly HttpListener _http=new(); private readonly TcpListener _printer;
    public CardapioStub(int httpPort,int printerPort){_http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");_http.Start();_printer=new(IPAddress.Loopback,printerPort);_printer.Start();Task.Run(Serve);Task.Run(Receive);}
    public static void Main(string[] args){using var stub=new CardapioStub(args.Length>0?int.Parse(args[0]):54321,args.Length>1?int.Parse(args[1]):9100);Console.WriteLine("Código de vinculação: "+stub.Code);for(string? line;(line=Console.ReadLine())!=null;)try{stub.Enqueue(line);}catch(Exception e){Console.WriteLine(e.Message);}}
    public string Enqueue(string line){var parts=line.Trim().Split([' '],2);lock(_jobs){var id="job-"+_jobs.Count;_jobs.Add((id,int.Parse(parts[0]),[..parts[1].Split(';').Select(x=>x.Trim())]));State[id]="na fila";return id;}}
    private void Serve(){for(;;){var context=_http.GetContext();using var request=JsonDocument.Parse(context.Request.InputStream);var (status,body)=Handle(request.RootElement,context.Request.Headers["x-connector-token"]);context.Response.StatusCode=status;context.Response.Close(JsonSerializer.SerializeToUtf8Bytes(body),false);}}
    private (int,object) Handle(JsonElement request,string? token){lock(_jobs){
        string Get(string name)=>request.GetProperty(name).GetString()??""; var action=Get("action");
        if(action=="pair"){if(Get("pairing_code")!=Code)return (400,new{error="Código de vinculação inválido."});var issued=Guid.NewGuid()+"";_tokens.Add(issued);return (200,new{connectorId="conector-1",companyName="Bar do Zé",deviceToken=issued});}
        if(!_tokens.Contains(token??""))return (401,new{error="Conector não autorizado."});
        if(action=="claim"){var jobs=_jobs.Where(x=>State[x.Id]=="na fila").Take(request.GetProperty("limit").GetInt32()).ToList();jobs.ForEach(x=>State[x.Id]="enviado");return (200,new{jobs=jobs.Select(x=>new{id=x.Id,orderId="pedido-"+x.Number,payload=new{orderNumber=x.Number,lines=x.Lines}})});}
        if(action is "complete" or "fail")State[Get("job_id")]=action=="complete"?"impresso":"falhou: "+Get("message");
        return (200,new{});}}
    private void Receive(){for(;;){using var reader=new StreamReader(_printer.AcceptTcpClient().GetStream(),Encoding.GetEncoding(1252));var text=Regex.Replace(reader.ReadToEnd(),@"\x1B@|[\x1B\x1D]..|[\0-\t\v-\x1F]","");Printed.Add(text);Console.WriteLine(text);}}
    public void Dispose(){_http.Close();_printer.Stop();}
}
