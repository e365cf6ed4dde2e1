<%@ WebHandler Language="C#" Class="FineUIPro.Examples.autocomplete.search_board" %>
