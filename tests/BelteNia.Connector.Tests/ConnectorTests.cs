/*
 * Integration tests that run ConnectorWorker against a CardapioStub on loopback ports. They check
 * pairing, printing, reprinting and the recovery of jobs left over from an earlier run. Each test
 * picks free ports, points local storage at a new temporary folder and disposes the stub
 * afterwards. Worker(true) pairs the worker, starts it, waits for a status starting with
 * "Conectado" and stops it again before the test asserts.
 */
using System.Net; using System.Net.Sockets; using Xunit;
namespace BelteNia.Connector;
public sealed class ConnectorTests:IDisposable{
    private readonly AppSettings _settings=new(){SupabaseUrl="http://127.0.0.1:"+FreePort(),PrinterHost="127.0.0.1",PrinterPort=FreePort()}; private readonly CardapioStub _stub; private string _status="";
    /// <summary>
    /// On Linux this env var decides LocalApplicationData, so each test instance reads and writes
    /// its own LocalStore files.
    /// </summary>
    public ConnectorTests(){Environment.SetEnvironmentVariable("XDG_DATA_HOME",Path.GetTempPath()+Guid.NewGuid());_stub=new(new Uri(_settings.SupabaseUrl).Port,_settings.PrinterPort);}
    /// <summary>
    /// Port 0 lets the OS choose a free port, which is released at once so the stub can bind it.
    /// </summary>
    private static int FreePort(){var listener=TcpListener.Create(0);listener.Start();var port=((IPEndPoint)listener.LocalEndpoint).Port;listener.Stop();return port;}
    /// <summary>
    /// Checks every 100 ms, up to 99 times (about ten seconds), then asserts the condition one last
    /// time.
    /// </summary>
    private static void Until(Func<bool> condition){for(var i=0;i<99&&!condition();i++)Thread.Sleep(100);Assert.True(condition());}
    private async Task<ConnectorWorker> Worker(bool run){var worker=new ConnectorWorker(_settings);worker.StatusChanged+=(text,_)=>_status=text;if(run){await worker.PairAsync(_stub.Code,default);worker.Start();Until(()=>_status.StartsWith("Conectado"));await worker.StopAsync();}return worker;}
    [Fact] public async Task PairsOnlyWithTheBackendsCode(){using var worker=await Worker(false);worker.Start();Until(()=>_status=="Aguardando vinculação");
        Assert.Equal("Conector ainda não vinculado.",(await Assert.ThrowsAsync<InvalidOperationException>(()=>new ConnectorApi(_settings).ClaimAsync(default))).Message);Assert.Equal("Código de vinculação inválido.",(await Assert.ThrowsAsync<InvalidOperationException>(()=>worker.PairAsync("ZZZZZZ",default))).Message);
        // The code is sent padded and lowercased, yet the stub only accepts the exact code, so
        // pairing must trim and uppercase it; the token on _settings has to match the saved file.
        await worker.PairAsync($" {_stub.Code.ToLowerInvariant()} ",default);var saved=LocalStore.LoadSettings();Assert.Equal([_settings.DeviceToken,"Bar do Zé"],[saved.DeviceToken,saved.CompanyName]);}
    [Fact] public async Task PrintsOrdersAndReprintsFromHistory(){_stub.Enqueue("42 1 X-Burger; 2 Açaí");_stub.Enqueue("43 1 Pão");using var worker=await Worker(true);worker.Reprint(worker.History[1]);worker.PrintTest();
        // The worker's History uses "Impresso" while the stub's job state is lowercase "impresso";
        // neither the reprint nor the test print adds a history entry, but both add a receipt, so
        // four are printed.
        Assert.Equal("Conectado — Bar do Zé",_status);Assert.Equal(["Impresso","Impresso","impresso","impresso"],[..worker.History.Select(x=>x.Status),.._stub.State.Values]);Until(()=>_stub.Printed.Count==4);
        var order="PEDIDO #42\n1 X-Burger\n2 Açaí\n\n\n\n";Assert.Equal([order,"PEDIDO #43\n1 Pão\n\n\n\n",order],_stub.Printed.Take(3));Assert.StartsWith("TESTE DE IMPRESSÃO\nBar do Zé\n",_stub.Printed[3]);}
    /// <summary>
    /// Sets up a previous run: job-0 was left mid-print and job-1 was recorded as printed, both
    /// still pending; the new port has no listener, so every print attempt fails.
    /// </summary>
    [Fact] public async Task ReportsFailedAndInterruptedJobs(){LocalStore.SavePending([new(){Id=_stub.Enqueue("1 Café")},new(){Id=_stub.Enqueue("2 Chá")}]);LocalStore.SaveHistory([new(){JobId="job-0",Status="Imprimindo"},new(){JobId="job-1",Status="Impresso"}]);_stub.Enqueue("3 Suco");_settings.PrinterPort=FreePort();
        // job-1 is completed on the backend without printing again, job-2 is failed with the first
        // history entry's message, the interrupted job-0 is failed with the app's own message, and
        // nothing reaches the printer.
        using var worker=await Worker(true);Assert.Equal(["Erro","Revisar","Impresso","impresso","falhou: "+worker.History[0].Message],[..worker.History.Select(x=>x.Status),_stub.State["job-1"],_stub.State["job-2"]]);Assert.StartsWith("falhou: O aplicativo",_stub.State["job-0"]);Assert.Empty(_stub.Printed);}
    public void Dispose()=>_stub.Dispose();
}
