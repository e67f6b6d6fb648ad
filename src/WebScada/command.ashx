<%@ WebHandler Language="C#" Class="WebScada.command" %>
