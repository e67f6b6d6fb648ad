<%@ WebHandler Language="C#" Class="WebScada.queryhist" %>
