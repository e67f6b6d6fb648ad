<%@ WebHandler Language="C#" Class="webSCADA.Data" %>
