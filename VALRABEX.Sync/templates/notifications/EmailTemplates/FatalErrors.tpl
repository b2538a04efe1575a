<html><head><style>%css%</style></head><body>
%header%
<div class="message"><b>The agent stopped on an error.</b><br>%message%</div>
<div class="footer">%timestamp%</div>
</body></html>
