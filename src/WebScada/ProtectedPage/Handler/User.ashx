<%@ WebHandler Language="C#" Class="webSCADA.ProtectedPage.Handler.User" %>
