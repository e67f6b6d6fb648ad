<%@ WebHandler Language="C#" Class="WebScada.gettagstable" %>
