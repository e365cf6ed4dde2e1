<%@ Page Language="C#" AutoEventWireup="true" Inherits="WMSService.HttpRequest.RequestService_H5" %>
