/*
 * Wraps one server function: each call POSTs a JSON body whose action field picks the operation,
 * sending the anon key as both apikey and bearer token. Pairing goes without the device token,
 * while claim, complete, fail and heartbeat calls need it and fail locally when it is blank.
 * Settings are read on every request, so UpdateSettings takes effect on the next call. Error
 * responses become InvalidOperationException carrying the server's error text or, for non-JSON
 * bodies, the status code and raw body.
 */
using System.Net.Http.Json; using System.Text.Json;
namespace BelteNia.Connector;
public sealed class ConnectorApi:IDisposable{
    /// <summary>
    /// One HttpClient serves all calls with a 25-second timeout, and JSON property names match
    /// regardless of case.
    /// </summary>
    private AppSettings _settings; private readonly HttpClient _http=new(){Timeout=TimeSpan.FromSeconds(25)}; private readonly JsonSerializerOptions _json=new(){PropertyNameCaseInsensitive=true};
    public ConnectorApi(AppSettings settings){_settings=settings;} public void UpdateSettings(AppSettings settings)=>_settings=settings;
    public async Task<PairResponse> PairAsync(string code,string deviceName,CancellationToken cancellationToken){
        // The code is trimmed and uppercased, so " ab12 " is sent as "AB12".
        var raw=await SendAsync(new{action="pair",pairing_code=code.Trim().ToUpperInvariant(),device_name=deviceName},false,cancellationToken);
        return JsonSerializer.Deserialize<PairResponse>(raw,_json)??throw new InvalidOperationException("Resposta de pareamento inválida.");
    }
    public async Task<List<PrintJob>> ClaimAsync(CancellationToken cancellationToken){
        // Asks for at most 10 jobs, and a null body or missing jobs list yields an empty list.
        var raw=await SendAsync(new{action="claim",limit=10},true,cancellationToken);return JsonSerializer.Deserialize<ClaimResponse>(raw,_json)?.Jobs??[];
    }
    public Task CompleteAsync(string jobId,CancellationToken cancellationToken)=>SendNoResultAsync(new{action="complete",job_id=jobId},cancellationToken);
    public Task FailAsync(string jobId,string message,CancellationToken cancellationToken)=>SendNoResultAsync(new{action="fail",job_id=jobId,message},cancellationToken);
    public Task HeartbeatAsync(CancellationToken cancellationToken)=>SendNoResultAsync(new{action="heartbeat",appVersion=System.Windows.Forms.Application.ProductVersion},cancellationToken);
    private async Task SendNoResultAsync(object payload,CancellationToken ct){_=await SendAsync(payload,true,ct);}
    private async Task<string> SendAsync(object payload,bool deviceAuth,CancellationToken ct){
        // TrimEnd keeps a trailing slash in the base URL from doubling before the path.
        var url=_settings.SupabaseUrl.TrimEnd('/')+"/functions/v1/printer-connector";
        using var request=new HttpRequestMessage(HttpMethod.Post,url){Content=JsonContent.Create(payload)}; request.Headers.TryAddWithoutValidation("apikey",_settings.AnonKey); request.Headers.TryAddWithoutValidation("Authorization","Bearer "+_settings.AnonKey);
        if(deviceAuth){ if(string.IsNullOrWhiteSpace(_settings.DeviceToken)) throw new InvalidOperationException("Conector ainda não vinculado."); request.Headers.TryAddWithoutValidation("x-connector-token",_settings.DeviceToken);} using var response=await _http.SendAsync(request,ct);
        var raw=await response.Content.ReadAsStringAsync(ct); if(response.IsSuccessStatusCode)return raw; try{using var doc=JsonDocument.Parse(raw);throw new InvalidOperationException(doc.RootElement.GetProperty("error").GetString()??"Falha de comunicação com o Cardápio+.");}catch(JsonException){throw new InvalidOperationException($"Servidor retornou {(int)response.StatusCode}: {raw}");}
    }
    public void Dispose()=>_http.Dispose();
}
