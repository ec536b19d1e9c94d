/*
 * Starts the connector with its saved settings and shows its only window, whose buttons pair the
 * connector, save the printer address, print a test page and reprint an entry. The window passes
 * the ConnectorWorker's status and history events to the UI thread. The worker starts when the
 * form is first shown, and it is stopped and disposed when the form closes. Every button action
 * goes through one wrapper, which shows any exception in a message box.
 */
using System.Drawing; using System.Windows.Forms;
namespace BelteNia.Connector;
public static class Program{[STAThread]public static void Main()=>Application.Run(new MainForm(LocalStore.LoadSettings()));}
public sealed class MainForm:Form{
    public MainForm(AppSettings settings){
        var worker=new ConnectorWorker(settings);Label status=new();TextBox code=new(),host=new(){Text=settings.PrinterHost};NumericUpDown port=new(){Maximum=65535,Value=settings.PrinterPort};ListBox list=new();HistoryEntry[] shown=[];
        // The list is bound to the shown snapshot, so a selected index still picks the same entry
        // after the worker's History changes.
        void ShowHistory(){shown=[..worker.History];list.DataSource=shown.Select(x=>$"{x.Time:dd/MM HH:mm}  #{x.OrderNumber}  {x.Status}  {x.Message}").ToList();}
        Text="Cardápio+ Conector";ClientSize=new(560,430);ShowHistory();Add(status,10,10,540);Add(new Label{Text="Código:"},10,42);Add(code,120,40,160);Add(Button("Vincular",async()=>MessageBox.Show("Vinculado a "+(await worker.PairAsync(code.Text,default)).CompanyName)),290,39,100);
        // The settings are written to disk before the worker gets them, so a restart loads the
        // same printer address.
        Add(new Label{Text="Impressora:"},10,74);Add(host,120,72,160);Add(port,290,72,70);Add(Button("Salvar",()=>{settings.PrinterHost=host.Text;settings.PrinterPort=(int)port.Value;LocalStore.SaveSettings(settings);worker.UpdateSettings(settings);return Task.CompletedTask;}),370,71,80);
        // With nothing selected, SelectedIndex is -1 and ElementAtOrDefault gives null, so Reprint
        // does nothing.
        Add(Button("Imprimir teste",()=>Task.Run(worker.PrintTest)),10,104,130);Add(list,10,138,540,250);Add(Button("Reimprimir",()=>{var entry=shown.ElementAtOrDefault(list.SelectedIndex);return entry==null?Task.CompletedTask:Task.Run(()=>worker.Reprint(entry));}),10,396,130);
        // Worker events can arrive off the UI thread, so they are marshalled with BeginInvoke.
        // StopAsync runs through Task.Run so its awaits do not need the UI thread, which the Wait
        // call blocks.
        worker.StatusChanged+=(text,ok)=>BeginInvoke(()=>{status.Text=text;status.ForeColor=ok?Color.Green:Color.Red;});worker.HistoryChanged+=()=>BeginInvoke(ShowHistory);Shown+=(_,_)=>worker.Start();FormClosing+=(_,_)=>{Task.Run(worker.StopAsync).Wait();worker.Dispose();};}
    private void Add(Control control,int x,int y,int width=100,int height=23){control.SetBounds(x,y,width,height);Controls.Add(control);}
    private static Button Button(string text,Func<Task> action){var button=new Button{Text=text};button.Click+=async(_,_)=>{try{await action();}catch(Exception e){MessageBox.Show(e.Message,"Erro");}};return button;}
}
