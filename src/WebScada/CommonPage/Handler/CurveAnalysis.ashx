<%@ WebHandler Language="C#" Class="webSCADA.CommonPage.Handler.CurveAnalysis" %>
