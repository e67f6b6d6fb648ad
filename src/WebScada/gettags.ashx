<%@ WebHandler Language="C#" Class="WebScada.gettags" %>
