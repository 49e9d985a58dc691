// Stand-in for SharePoint Server's list pages, in their plainest form: the list view, the
// new/edit form and the list settings page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SharePointHost
{
    public abstract class ListPage : Page
    {
        private SPList list;

        /// <summary>The list named by the List query value, looked up once per request.</summary>
        protected SPList List
        {
            get { return list ?? (list = SPContext.Current.Web.Lists[new Guid(Request.QueryString["List"])]); }
        }

        protected string ListUrl(string page) { return "/_layouts/" + page + "?List=" + List.ID; }

        protected static string Encode(object value) { return HttpUtility.HtmlEncode(value == null ? String.Empty : value.ToString()); }

        protected void WriteHead(HtmlTextWriter writer, string title)
        {
            writer.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>{0}</title></head><body><h2>{0}</h2>", Encode(title));
        }
    }

    /// <summary>Every item with all its values and role assignments; links to the forms and settings.</summary>
    public class ListViewPage : ListPage
    {
        protected override void Render(HtmlTextWriter writer)
        {
            SPList list = List;
            WriteHead(writer, SPContext.Current.Web.Title + " - " + list.Title);
            writer.Write("<p>Angemeldet als {0}</p><p>", Encode(SPContext.Current.Web.CurrentUser.Name));
            foreach (SPContentType contentType in list.ContentTypes)
                writer.Write("<a href=\"{0}&amp;ContentTypeId={1}\">Neu: {2}</a> | ", ListUrl("listform.aspx"), contentType.Id, Encode(contentType.Name));
            writer.Write("<a href=\"{0}\">Listeneinstellungen</a></p>", ListUrl("listedit.aspx"));
            // Every field that list.Fields yields becomes a column. SharePoint's list views show
            // only the fields chosen for the view.
            List<SPField> fields = list.Fields.Cast<SPField>().ToList();
            writer.Write("<table border=\"1\"><tr><th>ID</th><th>Inhaltstyp</th>");
            foreach (SPField field in fields) writer.Write("<th>{0}</th>", Encode(field.Title));
            writer.Write("<th>Berechtigungen</th><th></th></tr>");
            foreach (SPListItem item in list.Items)
            {
                writer.Write("<tr><td>{0}</td><td>{1}</td>", item.ID, Encode(item.ContentType.Name));
                foreach (SPField field in fields) writer.Write("<td><pre>{0}</pre></td>", Encode(item[field.InternalName]));
                writer.Write("<td>{0}</td>", item.HasUniqueRoleAssignments
                    ? String.Join("<br/>", item.RoleAssignments.Select(r => Encode(r.Member.Name + ": " + String.Join(", ", r.RoleDefinitionBindings.Select(d => d.Name)))))
                    : "geerbt");
                writer.Write("<td><a href=\"{0}&amp;ID={1}\">Bearbeiten</a></td></tr>", ListUrl("listform.aspx"), item.ID);
            }
            writer.Write("</table></body></html>");
        }
    }

    /// <summary>The new form (ContentTypeId=...) or edit form (ID=...) of the list.</summary>
    public class ListFormPage : ListPage
    {
        private readonly List<BaseFieldControl> fieldControls = new List<BaseFieldControl>();
        private readonly Label message = new Label { ID = "Message", CssClass = "ms-error" };
        private SPContentType contentType;
        private int itemId;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPList list = List;
            itemId = int.Parse(Request.QueryString["ID"] ?? "0");
            SPControlMode mode = itemId == 0 ? SPControlMode.New : SPControlMode.Edit;
            string typeId = itemId == 0 ? Request.QueryString["ContentTypeId"] : list.Items.GetItemById(itemId).ContentType.Id.ToString();
            contentType = list.ContentTypes.Cast<SPContentType>().FirstOrDefault(c => c.Id.ToString() == typeId)
                ?? list.ContentTypes.Cast<SPContentType>().First();

            Controls.Add(new LiteralControl(String.Format("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>{0}</title></head><body><h2>{0}: {1}</h2>",
                Encode(list.Title), Encode(mode == SPControlMode.New ? "Neu - " + contentType.Name : "Element " + itemId + " bearbeiten"))));
            HtmlForm form = new HtmlForm { ID = "ListForm" };
            Controls.Add(form);
            Controls.Add(new LiteralControl("</body></html>"));
            form.Controls.Add(message);
            form.Controls.Add(new LiteralControl("<table>"));
            foreach (SPField field in contentType.Fields)
            {
                if ((mode == SPControlMode.New ? field.ShowInNewForm : field.ShowInEditForm) == false) continue;
                BaseFieldControl control = field.FieldRenderingControl;
                control.ID = "Field_" + field.InternalName;
                control.ListId = list.ID;
                control.ItemId = itemId;
                control.ControlMode = mode;
                fieldControls.Add(control);
                form.Controls.Add(new LiteralControl("<tr><td valign=\"top\">" + Encode(field.Title) + (field.Required ? " *" : "") + "</td><td>"));
                form.Controls.Add(control);
                form.Controls.Add(new LiteralControl("</td></tr>"));
            }
            form.Controls.Add(new LiteralControl("</table>"));
            Button save = new Button { ID = "SaveButton", Text = "Speichern" };
            save.Click += Save;
            form.Controls.Add(save);
            form.Controls.Add(new LiteralControl("<a href=\"" + ListUrl("listview.aspx") + "\">Abbrechen</a>"));
        }

        private void Save(object sender, EventArgs e)
        {
            Validate();
            if (!IsValid) return;
            SPListItem item = itemId == 0 ? List.Items.Add() : List.Items.GetItemById(itemId);
            foreach (BaseFieldControl control in fieldControls)
                item[control.FieldName] = control.Value;
            item["ContentTypeId"] = contentType.Id.ToString();
            try
            {
                item.Update();
            }
            catch (SPException ex)
            {
                message.Text = Encode(ex.Message);
                return;
            }
            Response.Redirect(ListUrl("listview.aspx"), false);
        }
    }

    /// <summary>The list settings page that the Mailer settings page returns to.</summary>
    public class ListSettingsPage : ListPage
    {
        protected override void Render(HtmlTextWriter writer)
        {
            // SharePoint's list settings page offers the list's general, permission and column
            // settings. This stub shows only the Mailer settings link and a link back to the list.
            WriteHead(writer, "Listeneinstellungen - " + List.Title);
            writer.Write("<p><a href=\"/_layouts/Mailer/GroupMailerSettings.aspx?List={0}\">Mailer-Einstellungen</a></p>", List.ID);
            writer.Write("<p><a href=\"{0}\">Zurück zur Liste</a></p></body></html>", ListUrl("listview.aspx"));
        }
    }
}
