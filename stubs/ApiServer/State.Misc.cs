// Stands in for the restaurant platform's API server: chat messages, content groups, business
// directories, adverts, employees and store occupancy, and what the app sends to be kept
// (analytics sessions, log files).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public partial class State
    {
        public List<ChatMessage> ChatMessages { get; set; } = new List<ChatMessage>();
        public List<CmsGroup> CmsGroups { get; set; } = new List<CmsGroup>();
        /// <summary>Rows as the library's BusinessDirectory and BusinessDirectoryDepartment name their fields.</summary>
        public List<JObject> BusinessDirectories { get; set; } = new List<JObject>();
        public List<JObject> BusinessDirectoryDepartments { get; set; } = new List<JObject>();
        /// <summary>Adverts as the library's Advertising names their fields.</summary>
        public List<JObject> Advertising { get; set; } = new List<JObject>();
        public List<Employee> Employees { get; set; } = new List<Employee>();
        /// <summary>Employee access tokens and the employee each was issued to.</summary>
        public Dictionary<string, long> EmployeeTokens { get; } = new Dictionary<string, long>();
        /// <summary>People counted in each store by hour of the day ({Hour, Occupancy}), by store ID.</summary>
        public Dictionary<long, JArray> Occupancy { get; set; } = new Dictionary<long, JArray>();
        public List<JObject> AnalyticsSessions { get; } = new List<JObject>();
        public List<UploadedLog> UploadedLogs { get; } = new List<UploadedLog>();
    }

    /// <summary>A message of the chat about one thing (Tags and ExternalId name it); ClientID is null for the store's own.</summary>
    public class ChatMessage
    {
        public long ChatMessageID { get; set; }
        public long? ClientID { get; set; }
        public string Tags { get; set; }
        public long ExternalId { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
    }

    public class CmsGroup
    {
        public long CmsGroupID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A store employee and the stores it works for.</summary>
    public class Employee
    {
        public long EmployeeID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public List<long> Stores { get; set; } = new List<long>();
    }

    public class UploadedLog
    {
        public long? ClientID { get; set; }
        public string FileName { get; set; }
        public string Content { get; set; }
        public DateTime Date { get; set; }
    }
}
