<%@ WebHandler Language="C#" Class="WebScada.gettagsbypulgid" %>
