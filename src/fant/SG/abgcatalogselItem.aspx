<%@ Page Language="C#" Inherits="renrato.fant.SG.abgcatalogselItem" %>
