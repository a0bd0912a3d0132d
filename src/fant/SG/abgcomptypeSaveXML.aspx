<%@ Page Language="C#" AutoEventWireup="false" Inherits="renrato.fant.SG.abgcomptypeSaveXML" %>
