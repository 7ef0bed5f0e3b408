<%@ WebService Language="C#" Class="Leave.Leave" %>
