<%@ WebHandler Language="C#" Class="WebScada.getrealalarms" %>
