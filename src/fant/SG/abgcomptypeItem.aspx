<%@ Page Language="C#" Inherits="renrato.fant.SG.abgcomptypeItem" %>
