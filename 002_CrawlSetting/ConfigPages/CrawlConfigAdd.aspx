<%@ Page Language="C#" %>
<%@ Register TagPrefix="Crawl" Namespace="CrawlSetting" Assembly="CrawlSetting" %>
<html>
<head><title>Crawler Config</title></head>
<body>
<form id="form" runat="server">
<Crawl:CrawlTextTitle ID="title" runat="server" />
<Crawl:CrawlAddSetting ID="add" runat="server" />
</form>
</body>
</html>
