<%@ WebHandler Language="C#" Class="WebScada.getvalues" %>
