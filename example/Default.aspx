<%@ Page Language="C#" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%-- Stands in for the SharePoint page that hosts the web part: it adds the part as a web part zone
     would, draws the part's controls, and is the consumer on its "Row" connection. --%>
<script runat="server">
    AJAXWebPart.AJAXWebPart part;
    Label url = new Label();

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        part = new AJAXWebPart.AJAXWebPart();
        part.ID = "tree";
        zone.Controls.Add(part);
        // Mono's WebPart can't render itself (WebPart.Direction throws), so the zone draws the
        // part's controls. Mono's Part hides Control.Controls with an empty collection of its own.
        zone.SetRenderMethodDelegate((writer, container) =>
        {
            foreach (Control control in ((Control)part).Controls)
                control.RenderControl(writer);
        });
        // Makes the part's controls now: its ScriptManager must exist before any UpdatePanel.
        part.FindControl("scriptManager");
        UpdatePanel consumer = new UpdatePanel();
        consumer.ID = "consumer";
        consumer.UpdateMode = UpdatePanelUpdateMode.Always;
        url.ID = "url";
        consumer.ContentTemplateContainer.Controls.Add(url);
        form.Controls.Add(consumer);
    }

    // Mono has no WebPartManager to connect the parts, so the page asks the provider itself.
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        IWebPartRow provider = part.GetConnectionInterface();
        provider.GetRowData(row => url.Text = "Url: " + provider.Schema["Url"].GetValue(row));
    }
</script>
<html>
<body>
    <form id="form" runat="server">
        <asp:PlaceHolder ID="zone" runat="server" />
    </form>
</body>
</html>
