<%@ Page Language="C#" %>
<%@ Register TagPrefix="Crawl" Namespace="CrawlSetting" Assembly="CrawlSetting" %>
<html>
<head><title>Crawler Config</title></head>
<body>
<form id="form" runat="server">
<Crawl:CrawlTextTitle ID="title" runat="server" />
<Crawl:CrawlSetting ID="list" runat="server" />
<a href="CrawlConfigAdd.aspx?titleid=2">Add Content Source</a>
</form>
</body>
</html>
