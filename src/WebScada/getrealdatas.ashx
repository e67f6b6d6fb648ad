<%@ WebHandler Language="C#" Class="WebScada.getrealdatas" %>
