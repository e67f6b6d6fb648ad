<%@ WebHandler Language="C#" Class="WebScada.gethistags" %>
