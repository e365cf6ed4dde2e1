<%@ WebService Language="C#" Class="WMSService.WmsImpl" %>
