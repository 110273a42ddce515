/*
 * Supplies starter source code for each kind of user script. Every template class sets a display
 * Name, a SelectName equal to the interface its generated class implements, and a
 * ScriptTemplateType, and overrides GetCode to return C# source as a verbatim string. In eight of
 * the ten texts #name# stands where the class name goes. Each generated method body throws
 * NotImplementedException, and some bodies have commented hints for the values to return. Five
 * constructors also store GetCode's text in Code.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Mimerex.WebApp.Models.Admin.Scripts
{
    /// <summary>
    /// Command tied to an entity: the generated class sets a string Id and an Entity target in its
    /// constructor, decides per entity and person whether to show in Show, and does its work in
    /// Run.
    /// </summary>
    public class EntityCommandScriptTemplate : ScriptTemplate
    {
        public EntityCommandScriptTemplate()
        {
            Name = "EntityCommand";
            SelectName = "IEntityCommand";
            // Code holds the text exactly as GetCode returns it, with the #name# markers still in
            // place.
            Code = GetCode();
            Type = ScriptTemplateType.ICommand;
        }

        public override string GetCode()
        {
            // The verbatim string keeps line breaks as laid out, and the blanks after each = must
            // be filled in before the generated code compiles.
            return @"using System;
using System.Data;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

public class #name# : IEntityCommand 
{
    public string Id {get; set;}
    public Entity Entity {get; set;}

    public #name#()
    {
        Id = /* Unique ID (string) */;
        Entity = /* Entity.Request, Entity.Object */;
    }

    public EntityCommandShowResult Show(int entityId, int personId)
    {   
        /*
            int position = ; //Position (1-4)
            string icon =  ; //Fabric icon
            string name =  ; //Command name 
            bool show =    ; // Set if command should show for person
            return new EntityCommandShowResult (show, name, icon, position);
        */
        throw new NotImplementedException();
    }

    public CommandResult Run(int entityId, int personId)
    {
        /*
            MessageType messageType = ; // MessageType.None, MessageType.Info, MessageType.Warning, MessageType.Error
            string messageText = ; //message that is displayed to the user after the command is executed
            string navigateToUrl = ; //url that opens after executing the command
            return new CommandResult(messageType, messageText, navigateToUrl);
        */
        throw new NotImplementedException();
    }
}
";
        }
    }

    /// <summary>
    /// Command not tied to an entity: its constructor packs id, name, position and icon into a
    /// CommandDesc. Run and Show get an open SqlConnection and the person id, and Run returns a
    /// flag and two strings.
    /// </summary>
    public class GeneralCommandScriptTemplate : ScriptTemplate
    {
        public GeneralCommandScriptTemplate()
        {
            Name = "GeneralCommand";
            SelectName = "IGeneralCommand";
            Code = GetCode();
            Type = ScriptTemplateType.IGeneralCommand;
        }

        public override string GetCode()
        {
            // Unlike the entity command text, this one imports Microsoft.Data.SqlClient because
            // its methods take a SqlConnection.
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

public class #name# : IGeneralCommand 
{
    CommandDesc commandDesc;

    public #name#()
    {
        int id = /* Unique ID */;
        string name = /* Name */;
        int position = /* Position */;
        string icon = /* Fabric icon */;

        commandDesc = new CommandDesc(id, name, position, icon);
    }

    public CommandDesc CommandDesc
    {
        get
        {
            return commandDesc;
        }

        set
        {
            commandDesc = value;
        }
    }

    public Tuple<bool, string, string> Run(SqlConnection con, int personId)
    {
        throw new NotImplementedException();
    }

    public bool Show(SqlConnection con, int personId)
    {
        throw new NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// Ticket hooks: creation and change each get a connection, a transaction, the ticket id and
    /// the person id, and change also gets a properties string.
    /// </summary>
    public class TicketAutoActionScriptTemplate : ScriptTemplate
    {
        public TicketAutoActionScriptTemplate()
        {
            Name = "TicketAutoAction";
            SelectName = "ITicketAutoAction";
            Code = GetCode();
            Type = ScriptTemplateType.ITicketAutoAction;
        }

        public override string GetCode()
        {
            // A doubled quote inside a verbatim string yields one quote, so the generated Name
            // getter returns the text #name# and its setter discards any assignment.
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

public class #name# : ITicketAutoAction
{
    public string Name
    { 
        get => ""#name#"";
        set { } 
    }

    public void OnTicketChanged(SqlConnection con, SqlTransaction trans, int ticketId, int personId, string properties)
    {
        throw new System.NotImplementedException();
    }

    public void OnTicketCreated(SqlConnection con, SqlTransaction trans, int ticketId, int personId)
    {
        throw new System.NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// Act hooks for creation, change and removal, each given a connection, a transaction, the act
    /// id and the person id, with change also given properties.
    /// </summary>
    public class ActAutoActionScriptTemplate : ScriptTemplate
    {
        public ActAutoActionScriptTemplate()
        {
            Name = "ActAutoAction";
            SelectName = "IActAutoAction";
            Code = GetCode();
            Type = ScriptTemplateType.IActAutoAction;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

public class #name# : IActAutoAction 
{
    public string Name
    {
        get => ""#name#"";
        set { }
    }

    public void OnActChanged(SqlConnection con, SqlTransaction trans, int actId, int personId, string properties)
    {
        throw new NotImplementedException();
    }

    public void OnActCreated(SqlConnection con, SqlTransaction trans, int actId, int personId)
    {
        throw new NotImplementedException();
    }

    public void OnActRemoved(SqlConnection con, SqlTransaction trans, int actId, int personId)
    {
        throw new NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// Approval hooks: approve and reject get one approval item id, while adding and cancelling
    /// approvers get a sequence of ids, which is why this text imports System.Collections.Generic.
    /// </summary>
    public class TicketApprovalAutoActionScriptTemplate : ScriptTemplate
    {
        public TicketApprovalAutoActionScriptTemplate()
        {
            Name = "TicketApprovalAutoAction";
            SelectName = "ITicketApprovalAutoAction";
            Code = GetCode();
            Type = ScriptTemplateType.ITicketApprovalAutoAction;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.Apps.API;
using System.Collections.Generic; 
using Mimerex.API.Common.Model.Database;
using System.Linq;
using Mimerex.Context;
using Dapper;

public class #name# : ITicketApprovalAutoAction 
{
    public string Name
    {
        get => ""#name#"";
        set { } 
    }

    public void OnApproved(SqlConnection con, SqlTransaction trans, int ticketId, int approvalItemId)
    {
        throw new NotImplementedException();
    }

    public void OnRejected(SqlConnection con, SqlTransaction trans, int ticketId, int approvalItemId)
    {
        throw new NotImplementedException();
    }

    public void OnApproverAdded(SqlConnection con, SqlTransaction trans, int ticketId, IEnumerable<int> approvalItemIds)
    {
        throw new NotImplementedException();
    }

    public void OnApproverCanceled(SqlConnection con, SqlTransaction trans, int ticketId, IEnumerable<int> approvalItemIds)
    {
        throw new NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// Incoming mail hook: OnMessageReceived returns a bool and gets the message, section, ticket
    /// and sender person ids inside a transaction.
    /// </summary>
    public class MailMessageAutoActionScriptTemplate : ScriptTemplate
    {
        public MailMessageAutoActionScriptTemplate()
        {
            Name = "MailMessageAutoAction";
            SelectName = "IMailMessageAutoAction";
            Type = ScriptTemplateType.IMailMessageAutoAction;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.Apps.API;
using Rebex.Mail;
using Mimerex.Context;
using Dapper;

public class #name# : IMailMessageAutoAction
{
    public string Name 
    { 
        get => ""#name#"";
        set { } 
    }

    public bool OnMessageReceived(SqlConnection con, SqlTransaction trans, MailMessage message, int sectionId, int ticketId, int fromPersonId)
    {
        throw new System.NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// Periodic job hook that receives only a connection and no transaction or person id.
    /// </summary>
    public class PeriodicActionScriptTemplate : ScriptTemplate
    {
        public PeriodicActionScriptTemplate()
        {
            Name = "PeriodicAction";
            SelectName = "IPeriodicAction";
            Type = ScriptTemplateType.IPeriodicAction;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

public class #name# : IPeriodicAction
{
    public string Name 
    { 
        get => ""#name#"";
        set { }
    }

    public void OnPeriod(SqlConnection con)
    {
        throw new System.NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// Entity tab whose Show result carries visibility, tab name and URL; its Type is IView, while
    /// SelectName follows the interface name.
    /// </summary>
    public class TabScriptTemplate : ScriptTemplate
    {
        public TabScriptTemplate()
        {
            Name = "EntityTab";
            SelectName = "IEntityTab";
            Type = ScriptTemplateType.IView;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Mimerex.Global;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

public class #name# : IEntityTab
{
    public string Id {get; set;}
    public Entity Entity {get; set;}

    public #name#() 
    {
        Id = /* Unique ID (string) */;
        Entity = /* Entity.Request, Entity.Object */;
    }

    public EntityTabShowResult Show(int entityId, int personId)
    {           
        /*
            bool show =   ; //Set if tab should show for person
            string name = ; // Tab name 
            string url =  ; // Url to show in tab 
            return new EntityTabShowResult (show, name, url);
        */
        throw new NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// The text declares a fixed class name with no #name# marker and no Name property; the
    /// modifying hook returns a result, and both hooks take one event-args object.
    /// </summary>
    public class ObjectPropertyAutoActionScriptTemplate : ScriptTemplate
    {
        public ObjectPropertyAutoActionScriptTemplate()
        {
            Name = "ObjectPropertyAutoAction";
            SelectName = "IObjectPropertyAutoAction";
            Type = ScriptTemplateType.IObjectPropertyAutoAction;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

class ObjectPropertyAutoAction : IObjectPropertyAutoAction
{
    public ObjectPropertyModifyResult OnObjectPropertyModifying(ObjectPropertyEventArgs e)
    {
        throw new NotImplementedException();
    }

    public void OnObjectPropertyModified(ObjectPropertyEventArgs e)
    {
        throw new NotImplementedException();
    }
}";
        }
    }

    /// <summary>
    /// The text also uses a fixed class name. OnObjectMoving gets the new parent id and returns a
    /// flag and a string, and OnObjectMoved gets the old parent id.
    /// </summary>
    public class ObjectMoveAutoActionScriptTemplate : ScriptTemplate
    {
        public ObjectMoveAutoActionScriptTemplate()
        {
            Name = "ObjectMoveAutoAction";
            SelectName = "IObjectMoveAutoAction";
            Type = ScriptTemplateType.IObjectMoveAutoAction;
        }

        public override string GetCode()
        {
            return @"using System;
using System.Data;
using Microsoft.Data.SqlClient;
using Mimerex.Apps.API;
using Mimerex.Context;
using Dapper;

class ObjectMoveAutoAction : IObjectMoveAutoAction
{
    public Tuple<bool, string> OnObjectMoving(SqlConnection con, int objectId, int newParentObjectId, int personId)
    {
        throw new NotImplementedException();
    }

    public void OnObjectMoved(SqlConnection con, int objectId, int oldParentObjectId, int personId)
    {
        throw new NotImplementedException();
    }
}";
        }
    }
}
