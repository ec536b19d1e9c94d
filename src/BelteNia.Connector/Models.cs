/*
 * Data shapes for the connector: stored settings with their defaults (a 5-second poll, printer
 * port 9100), the backend's pairing and claim replies, a print job with its payload, and a history
 * entry that keeps the payload next to its status and message.
 */
namespace BelteNia.Connector;
public sealed class AppSettings{public string SupabaseUrl{get;set;}="";public string AnonKey{get;set;}="";public string? ConnectorId{get;set;}public string? CompanyName{get;set;}public string? DeviceToken{get;set;}public int PollSeconds{get;set;}=5;public string PrinterHost{get;set;}="";public int PrinterPort{get;set;}=9100;}
public sealed record PairResponse(string ConnectorId,string CompanyName,string DeviceToken);
public sealed record ClaimResponse(List<PrintJob>? Jobs);
/// <summary>
/// Without a payload a job gets order 0 and no lines, so it still prints a "PEDIDO #0" header.
/// </summary>
public sealed class PrintJob{public string Id{get;set;}="";public string OrderId{get;set;}="";public PrintPayload Payload{get;set;}=new(0,[]);}
public sealed record PrintPayload(int OrderNumber,List<string> Lines);
public sealed class HistoryEntry{public string JobId{get;set;}="";public string OrderId{get;set;}="";public int OrderNumber{get;set;}public PrintPayload Payload{get;set;}=new(0,[]);public string Status{get;set;}="";public string Message{get;set;}="";public DateTimeOffset Time{get;set;}}
