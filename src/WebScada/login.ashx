<%@ WebHandler Language="C#" Class="WebScada.login" %>
