<%@ Application Language="C#" Inherits="webSCADA.Global" %>
