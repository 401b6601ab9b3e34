<%@ WebService Language="C#" Class="GeneXus.Programs.reorganization, Reorganization" %>
