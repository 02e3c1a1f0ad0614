// A caller of Plugin.MtSql's helper: opens a database, saves a record, reads it back by a property.
using System;
using System.IO;
using System.Linq;
using Plugin.MtSql;
using Plugin.MtSql.Models;

var helper = CrossMtSql.Helper;
helper.Initialize("example.db3", Directory.CreateTempSubdirectory("mtsql").FullName);
helper.CreateTable<Contact>();
var contact = new Contact { Name = "Ada" };
helper.Save(contact);
contact.Name = "Ada L.";
helper.Save(contact);
Console.WriteLine($"{helper.Count<Contact>()} contact: {helper.GetBy<Contact>(nameof(Contact.Name), "Ada L.").Single().Id}");

public class Contact : BaseModel
{
    public string Name { get; set; }
}
