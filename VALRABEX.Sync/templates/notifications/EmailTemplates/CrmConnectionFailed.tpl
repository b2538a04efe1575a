<html><head><style>%css%</style></head><body>
%header%
<div class="message"><b>The connection to the CRM failed.</b><br>%message%</div>
<div class="footer">%timestamp%</div>
</body></html>
